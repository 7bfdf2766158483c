namespace De.Lantavo.Common
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The channel of a client session, seen apart from the transport that carries it.
    /// </summary>
    public interface ILantavoCommunicationObject
    {
        /// <summary>Gets the id of the transport session.</summary>
        string SessionId { get; }

        /// <summary>Gets the address of the client.</summary>
        string RemoteAddress { get; }

        /// <summary>Gets the state of the channel.</summary>
        CommunicationState State { get; }

        /// <summary>Occurs when the channel has closed.</summary>
        event EventHandler Closed;

        /// <summary>Occurs when the channel has faulted.</summary>
        event EventHandler Faulted;

        /// <summary>Closes the channel gracefully.</summary>
        void Close();

        /// <summary>Closes the underlying transport at once.</summary>
        void Abort();
    }
}
