/*
 * Contract for reaching connected clients by Guid over a TChannel: it lists ids per client type,
 * pings clients and runs delegates against their channel.
 */
using De.Lantavo.Common;
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace De.Lantavo.Server
{
    public interface ILantavoCallbackManager<TChannel>
    {
        IEnumerable<Guid> GetClientIds(LantavoClientTypes clientType);

        void Ping(Guid clientId);

        /// <summary>
        /// Unlike Ping, this variant reports its outcome as a bool.
        /// </summary>
        bool TryPing(Guid clientId);

        void Execute(Guid clientId, Action<TChannel> method);

        TReturn Execute<TReturn>(Guid clientId, Func<TChannel, TReturn> method);
    }
}
