namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Crypto;

    /// <summary>
    /// A user name with its password kept encrypted for the master key of the server.
    /// </summary>
    [DataContract]
    public class LantavoSecureUserSetting
    {
        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the encrypted password.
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

        /// <summary>
        /// Gets or sets what decrypts the password; it is set where the setting is used and never sent.
        /// </summary>
        [IgnoreDataMember]
        public ILantavoMasterSecretDecryptionProvider MasterSecretDecryptionProvider { get; set; }

        /// <summary>
        /// Decrypts the password.
        /// </summary>
        /// <returns>The password in plain text; null when there is none.</returns>
        public string GetPassword()
        {
            if (PasswordEncrypted == null)
            {
                return null;
            }
            if (MasterSecretDecryptionProvider == null)
            {
                throw new InvalidOperationException("No master secret decryption provider is set.");
            }
            return MasterSecretDecryptionProvider.Decrypt(PasswordEncrypted, PasswordPublicKey, PasswordSalt, PasswordNonce);
        }
    }
}
