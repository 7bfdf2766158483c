namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Principal;

    using De.Lantavo.Common.Crypto;

    /// <summary>
    /// The credential a client sends to log a user on; the password travels encrypted for the master
    /// key of the server.
    /// </summary>
    [DataContract]
    public class LantavoCredential : ILantavoCredential
    {
        /// <inheritdoc />
        [DataMember]
        public string Identifier { get; set; }

        /// <inheritdoc />
        public string UserName
        {
            get
            {
                var separator = Identifier?.LastIndexOf('\\') ?? -1;
                return separator < 0 ? Identifier : Identifier.Substring(separator + 1);
            }
        }

        /// <inheritdoc />
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the password encrypted for the master key of the server.
        /// </summary>
        [DataMember]
        public string PasswordEncrypted { get; set; }

        /// <summary>
        /// Gets or sets the public key the password was encrypted with.
        /// </summary>
        [DataMember]
        public string PasswordPublicKey { get; set; }

        /// <summary>
        /// Gets or sets the salt of the encryption of the password.
        /// </summary>
        [DataMember]
        public byte[] PasswordSalt { get; set; }

        /// <summary>
        /// Gets or sets the nonce of the encryption of the password.
        /// </summary>
        [DataMember]
        public byte[] PasswordNonce { get; set; }

        /// <inheritdoc />
        [DataMember]
        public bool PasswordIsHardwareToken { get; set; }

        /// <inheritdoc />
        [DataMember]
        public byte[] Token { get; set; }

        /// <inheritdoc />
        [DataMember]
        public byte[] SessionSalt { get; set; }

        /// <inheritdoc />
        [DataMember]
        public byte[] SessionSalt2 { get; set; }

        /// <summary>
        /// Gets or sets the Windows identity the connection authenticated; it is set on the server and never sent.
        /// </summary>
        [IgnoreDataMember]
        public WindowsIdentity AuthenticatedIdentity { get; set; }

        /// <inheritdoc />
        public void SetDecryptedPassword(ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider)
        {
            if (PasswordEncrypted == null)
            {
                return;
            }
            if (masterSecretDecryptionProvider == null)
            {
                throw new ArgumentNullException(nameof(masterSecretDecryptionProvider));
            }
            Password = masterSecretDecryptionProvider.Decrypt(PasswordEncrypted, PasswordPublicKey, PasswordSalt, PasswordNonce);
            PasswordEncrypted = null;
        }

        /// <inheritdoc />
        public bool IsWindowsAuthenticated()
        {
            return AuthenticatedIdentity != null && AuthenticatedIdentity.IsAuthenticated;
        }
    }
}
