namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// One round of a multi-step (SSPI) authentication handshake between a client and the server.
    /// </summary>
    /// <typeparam name="T">The payload: the client's credential in a request, the authentication result in a response.</typeparam>
    [DataContract]
    public class LantavoAuthenticationHandshakeContainer<T>
    {
        /// <summary>
        /// The payload of this round.
        /// </summary>
        [DataMember]
        public T Payload { get; set; }

        /// <summary>
        /// The id of the server-side handshake partner; null in the first request of a handshake.
        /// </summary>
        [DataMember]
        public Guid? SspiServerId { get; set; }
    }
}
