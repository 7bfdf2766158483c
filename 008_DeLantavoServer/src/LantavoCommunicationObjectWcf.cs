/*
 * Presents a WCF context channel as a session communication object: it records the client's remote
 * address once when built, forwards the channel's Closed and Faulted events to the base class
 * handlers, and passes the session id, state, Close and Abort straight through to the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The session channel of a client connected through WCF.
    /// </summary>
    public sealed class LantavoCommunicationObjectWcf : LantavoCommunicationObjectBase
    {
        private readonly IContextChannel _channel;
        private readonly string _remoteAddress;

        /// <summary>
        /// Wraps the channel of the client's operation context.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public LantavoCommunicationObjectWcf(IContextChannel channel)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
            // Read only here, since OperationContext.Current is set only while a WCF operation is
            // running.
            var endpoint = OperationContext.Current?.IncomingMessageProperties?[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            // Gives "address:port" from the endpoint property; without one, the channel's remote
            // URI, or null when that is missing too.
            _remoteAddress = endpoint != null ? endpoint.Address + ":" + endpoint.Port : channel.RemoteAddress?.Uri?.ToString();
            _channel.Closed += (sender, e) => OnClosed();
            _channel.Faulted += (sender, e) => OnFaulted();
        }

        /// <inheritdoc />
        public override string SessionId => _channel.SessionId;

        /// <inheritdoc />
        public override string RemoteAddress => _remoteAddress;

        /// <inheritdoc />
        public override CommunicationState State => _channel.State;

        /// <inheritdoc />
        public override void Close()
        {
            _channel.Close();
        }

        /// <inheritdoc />
        public override void Abort()
        {
            _channel.Abort();
        }
    }
}
