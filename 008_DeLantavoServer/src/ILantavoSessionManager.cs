using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Controls the sessions of the connected clients: log-on and log-off, the changes each client
    /// is told about, and the shutdown notice.
    /// </summary>
    public interface ILantavoSessionManager : ILantavoSessionManager<ILantavoServiceCallback>
    {
        /// <summary>
        /// Gets the reason the server shuts down; null while it runs.
        /// </summary>
        LantavoShutdownReason? ShutdownReason { get; }

        /// <summary>
        /// Occurs when a client logs on.
        /// </summary>
        event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOn;

        /// <summary>
        /// Occurs when a client has logged off or its channel died.
        /// </summary>
        event EventHandler<LantavoClientLogOnOffEventArgs> ClientLogOff;

        /// <summary>
        /// Initializes the session manager and starts sending the changes.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Registers the log-on of a client.
        /// </summary>
        /// <param name="info">The session of the client.</param>
        /// <exception cref="LantavoConcurrentLogOnException">A session with the same client id is still open.</exception>
        void LogOn(LantavoSessionInfo info);

        /// <summary>
        /// Registers the log-off of a client; its channel is closed shortly after.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        void LogOff(Guid clientId);

        /// <summary>
        /// Finds a session by its session id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>The session; null when none or more than one has the id.</returns>
        LantavoSessionInfo GetSessionInfoBySessionId(string sessionId);

        /// <summary>
        /// Finds a session by its client id.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns>The session; null when there is none.</returns>
        LantavoSessionInfo GetSessionInfoByClientId(Guid clientId);

        /// <summary>
        /// Adds changes for one client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="changes">The changes.</param>
        void AddChangeInfoToClient(Guid clientId, LantavoChanges changes);

        /// <summary>
        /// Adds changes for all clients.
        /// </summary>
        /// <param name="changes">The changes.</param>
        void AddChangeInfoToAllClients(LantavoChanges changes);

        /// <summary>
        /// Gets the sessions of the clients that carry every bit of the given types.
        /// </summary>
        /// <param name="clientTypes">The bitset of client types to consider.</param>
        ICollection<LantavoSessionInfo> GetClientsHavingType(LantavoClientTypes clientTypes);

        /// <summary>
        /// Tells every client except the server monitor that the server shuts down.
        /// </summary>
        /// <param name="reason">The reason.</param>
        void InformAllClientsExceptMonitorAboutServerShutdown(LantavoShutdownReason reason);
    }
}
