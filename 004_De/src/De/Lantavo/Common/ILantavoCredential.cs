namespace De.Lantavo.Common
{
    using De.Lantavo.Common.Crypto;

    /// <summary>
    /// What a client logs a user on with: a name and a password, a card number or a token made from the
    /// session salts, or the Windows identity the connection was authenticated with.
    /// </summary>
    public interface ILantavoCredential
    {
        /// <summary>
        /// Gets the name the user logs on with, as given.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Gets the account name of the user: the identifier without its domain.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Gets the password in plain text once it is decrypted, or the card number.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Gets whether the password is the number of the user's card.
        /// </summary>
        bool PasswordIsHardwareToken { get; }

        /// <summary>
        /// Gets the token the client made from its secret and a session salt.
        /// </summary>
        byte[] Token { get; }

        /// <summary>
        /// Gets the current session salt.
        /// </summary>
        byte[] SessionSalt { get; }

        /// <summary>
        /// Gets the session salt before the current one.
        /// </summary>
        byte[] SessionSalt2 { get; }

        /// <summary>
        /// Decrypts the password that was sent encrypted for the master key of the server; does nothing
        /// when it is already decrypted or none was sent.
        /// </summary>
        /// <param name="masterSecretDecryptionProvider">What decrypts with the master secret of the server.</param>
        void SetDecryptedPassword(ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider);

        /// <summary>
        /// Returns whether the connection authenticated the user through Windows.
        /// </summary>
        bool IsWindowsAuthenticated();
    }
}
