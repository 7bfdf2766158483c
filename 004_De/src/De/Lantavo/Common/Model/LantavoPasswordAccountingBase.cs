namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the user accounting keeps of an entity protected by a password (a user, an accounting item): its
    /// name, the password in plain text while a client sets it, and the salts and secrets made from it.
    /// </summary>
    [DataContract]
    public abstract class LantavoPasswordAccountingBase : IRecognizeCredentials
    {
        /// <summary>
        /// Gets or sets the name shown (the name the entity logs on with).
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the password in plain text, as a client gives it to set it; the user accounting
        /// makes the secrets from it and clears it.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the salt of the secret the server checks the password with; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ServerAuthenticationSalt { get; set; }

        /// <summary>
        /// Gets or sets the secret the server checks the password with; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ServerAuthenticationSecret { get; set; }

        /// <summary>
        /// Gets or sets the salt of the client's secret of the password; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ClientAuthenticationSalt { get; set; }

        /// <summary>
        /// Gets or sets the client's secret of the password; never sent.
        /// </summary>
        [IgnoreDataMember]
        public byte[] ClientAuthenticationSecret { get; set; }
    }
}
