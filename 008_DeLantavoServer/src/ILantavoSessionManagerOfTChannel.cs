using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Finds the sessions of the connected clients and their callback channels of type TChannel.
    /// </summary>
    /// <typeparam name="TChannel">The type of the callback channel.</typeparam>
    public interface ILantavoSessionManager<TChannel>
    {
        /// <summary>
        /// Gets the sessions of the clients whose every type bit lies inside the given types.
        /// </summary>
        /// <param name="clientTypes">The bitset of client types to consider.</param>
        ICollection<LantavoSessionInfo> GetClientsByType(LantavoClientTypes clientTypes);

        /// <summary>
        /// Gets the callback channel of a client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns>The channel; null when the client has no session.</returns>
        TChannel GetCallbackChannel(Guid clientId);
    }
}
