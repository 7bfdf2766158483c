namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A print service that is logged on to the server.
    /// </summary>
    [DataContract]
    public class LantavoPrintServiceInfo
    {
        /// <summary>
        /// Creates the info without a client.
        /// </summary>
        public LantavoPrintServiceInfo()
        {
        }

        /// <summary>
        /// Creates the info of a print service client.
        /// </summary>
        /// <param name="clientId">The client id of the print service.</param>
        public LantavoPrintServiceInfo(Guid clientId)
        {
            ClientId = clientId;
        }

        /// <summary>
        /// The client id of the print service.
        /// </summary>
        [DataMember]
        public Guid ClientId { get; set; }
    }
}
