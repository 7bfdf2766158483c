namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// Event data of a client logging on or off.
    /// </summary>
    public class LantavoClientLogOnOffEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientLogOnOffEventArgs"/> class.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientType">The client type.</param>
        public LantavoClientLogOnOffEventArgs(Guid clientId, LantavoClientTypes clientType)
        {
            ClientId = clientId;
            ClientType = clientType;
        }

        /// <summary>Gets the client id.</summary>
        public Guid ClientId { get; }

        /// <summary>Gets the client type.</summary>
        public LantavoClientTypes ClientType { get; }
    }
}
