namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The SMTP server the server sends its e-mails through (notifications and test mails).
    /// </summary>
    [DataContract]
    public class LantavoSmtpSetting
    {
        /// <summary>
        /// Gets or sets the host name or address of the SMTP server.
        /// </summary>
        [DataMember]
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the port of the SMTP server.
        /// </summary>
        [DataMember]
        public int PortNumber { get; set; } = 25;

        /// <summary>
        /// Gets or sets whether the connection is encrypted (TLS on port 465, STARTTLS on any other port).
        /// </summary>
        [DataMember]
        public bool UseSsl { get; set; }

        /// <summary>
        /// Gets or sets the sender; the mails carry it as the sender's name and address.
        /// </summary>
        [DataMember]
        public string SenderName { get; set; }

        /// <summary>
        /// Gets or sets the user name to log on to the SMTP server with; none means no log on.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password to log on to the SMTP server with.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Tells whether the setting names a server, a port and a sender, so that a mail can be sent with it.
        /// </summary>
        public bool Valid()
        {
            return !string.IsNullOrWhiteSpace(ServerName)
                && PortNumber > 0 && PortNumber <= 65535
                && !string.IsNullOrWhiteSpace(SenderName);
        }
    }
}
