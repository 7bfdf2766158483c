namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.Serialization;

    using De.Lantavo.Common.Crypto;

    /// <summary>
    /// How the server reaches the user domain (Active Directory / LDAP): server, container, the account it binds
    /// with (the password kept encrypted for the master key of the server), SSL, how often the domain users are
    /// read, and how domain groups map to roles and directory attributes to user properties.
    /// </summary>
    [DataContract]
    public class LantavoDomainSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// How often the domain users are read when nothing else is set: one hour, in milliseconds.
        /// </summary>
        public const int DefaultServerPollingInterval = 3600000;

        private string _serverName;
        private string _container;
        private string _userName;
        private string _password;
        private string _passwordEncrypted;
        private string _passwordPublicKey;
        private byte[] _passwordSalt;
        private byte[] _passwordNonce;
        private LantavoSslUsage _sslUsage;
        private int _serverPollingInterval;
        private bool _allowAuthenticateByCard;
        private LantavoStringToStringDictionary _groupToRoleDictionary;
        private LantavoStringToStringDictionary _attributeToPropertyDictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoDomainSetting"/> class with its defaults.
        /// </summary>
        public LantavoDomainSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs after any value of the setting changed (after <see cref="PropertyChanged"/>).
        /// </summary>
        public event EventHandler ObjectChanged;

        /// <summary>
        /// Gets or sets the name or address of the domain server; an empty name means no domain is used.
        /// </summary>
        [DataMember]
        public string ServerName
        {
            get { return _serverName; }
            set { SetValue(ref _serverName, value, nameof(ServerName)); }
        }

        /// <summary>
        /// Gets or sets the distinguished name of the container searched (for example "DC=corp,DC=example,DC=com");
        /// null for the root of the server.
        /// </summary>
        [DataMember]
        public string Container
        {
            get { return _container; }
            set { SetValue(ref _container, value, nameof(Container)); }
        }

        /// <summary>
        /// Gets or sets the user name the server binds with.
        /// </summary>
        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { SetValue(ref _userName, value, nameof(UserName)); }
        }

        /// <summary>
        /// Gets or sets the password in plain text, as it may stand in a setting file; <see cref="EncryptPassword"/>
        /// replaces it with the encrypted one.
        /// </summary>
        [DataMember]
        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value, nameof(Password)); }
        }

        /// <summary>
        /// Gets or sets the encrypted password.
        /// </summary>
        [DataMember]
        public string PasswordEncrypted
        {
            get { return _passwordEncrypted; }
            set { SetValue(ref _passwordEncrypted, value, nameof(PasswordEncrypted)); }
        }

        /// <summary>
        /// Gets or sets the public key the password was encrypted with.
        /// </summary>
        [DataMember]
        public string PasswordPublicKey
        {
            get { return _passwordPublicKey; }
            set { SetValue(ref _passwordPublicKey, value, nameof(PasswordPublicKey)); }
        }

        /// <summary>
        /// Gets or sets the salt of the encryption of the password.
        /// </summary>
        [DataMember]
        public byte[] PasswordSalt
        {
            get { return _passwordSalt; }
            set { SetValue(ref _passwordSalt, value, nameof(PasswordSalt)); }
        }

        /// <summary>
        /// Gets or sets the nonce of the encryption of the password.
        /// </summary>
        [DataMember]
        public byte[] PasswordNonce
        {
            get { return _passwordNonce; }
            set { SetValue(ref _passwordNonce, value, nameof(PasswordNonce)); }
        }

        /// <summary>
        /// Gets or sets whether LDAP over SSL is used.
        /// </summary>
        [DataMember]
        public LantavoSslUsage SslUsage
        {
            get { return _sslUsage; }
            set { SetValue(ref _sslUsage, value, nameof(SslUsage)); }
        }

        /// <summary>
        /// Gets or sets how often the domain users are read again, in milliseconds.
        /// </summary>
        [DataMember]
        public int ServerPollingInterval
        {
            get { return _serverPollingInterval; }
            set { SetValue(ref _serverPollingInterval, value, nameof(ServerPollingInterval)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether domain users may log on with the card number read from the directory.
        /// </summary>
        [DataMember]
        public bool AllowAuthenticateByCard
        {
            get { return _allowAuthenticateByCard; }
            set { SetValue(ref _allowAuthenticateByCard, value, nameof(AllowAuthenticateByCard)); }
        }

        /// <summary>
        /// Gets or sets which role a domain group stands for: group name to role name.
        /// </summary>
        [DataMember]
        public LantavoStringToStringDictionary GroupToRoleDictionary
        {
            get { return _groupToRoleDictionary; }
            set { SetValue(ref _groupToRoleDictionary, value, nameof(GroupToRoleDictionary)); }
        }

        /// <summary>
        /// Gets or sets which user property a directory attribute fills: attribute name to property name
        /// (for example "employeeNumber" to "CardNumber").
        /// </summary>
        [DataMember]
        public LantavoStringToStringDictionary AttributeToPropertyDictionary
        {
            get { return _attributeToPropertyDictionary; }
            set { SetValue(ref _attributeToPropertyDictionary, value, nameof(AttributeToPropertyDictionary)); }
        }

        /// <summary>
        /// Gets or sets what decrypts the password; it is set where the setting is used and never sent.
        /// </summary>
        [IgnoreDataMember]
        public ILantavoMasterSecretDecryptionProvider MasterSecretDecryptionProvider { get; set; }

        /// <summary>
        /// Gets or sets what encrypts the password; it is set where the setting is used and never sent.
        /// </summary>
        [IgnoreDataMember]
        public ILantavoMasterSecretEncryptionProvider MasterSecretEncryptionProvider { get; set; }

        /// <summary>
        /// Tells whether a domain is to be used at all, that is whether a server is named.
        /// </summary>
        public bool IsActive()
        {
            return !string.IsNullOrWhiteSpace(ServerName);
        }

        /// <summary>
        /// Tells whether the setting is complete enough to bind to the domain: a server, a user name and a password.
        /// </summary>
        public bool IsValid()
        {
            return IsActive()
                && !string.IsNullOrWhiteSpace(UserName)
                && (PasswordEncrypted != null || !string.IsNullOrEmpty(Password));
        }

        /// <summary>
        /// Gets the password in plain text: the encrypted one decrypted, or else the plain one.
        /// </summary>
        /// <returns>The password; null when there is none.</returns>
        /// <exception cref="InvalidOperationException">The password is encrypted and no decryption provider is set.</exception>
        public string GetPassword()
        {
            if (PasswordEncrypted == null)
            {
                return Password;
            }
            if (MasterSecretDecryptionProvider == null)
            {
                throw new InvalidOperationException("No master secret decryption provider is set.");
            }
            return MasterSecretDecryptionProvider.Decrypt(PasswordEncrypted, PasswordPublicKey, PasswordSalt, PasswordNonce);
        }

        /// <summary>
        /// Replaces a password in plain text by the encrypted one.
        /// </summary>
        /// <returns><c>true</c> when a plain password was encrypted, <c>false</c> when there was none.</returns>
        /// <exception cref="InvalidOperationException">There is a plain password and no encryption provider is set.</exception>
        public bool EncryptPassword()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return false;
            }
            if (MasterSecretEncryptionProvider == null)
            {
                throw new InvalidOperationException("No master secret encryption provider is set.");
            }
            (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) = MasterSecretEncryptionProvider.Encrypt(Password);
            PasswordEncrypted = encryptedSecret;
            PasswordPublicKey = encodedPublicKey;
            PasswordSalt = salt;
            PasswordNonce = nonce;
            Password = null;
            return true;
        }

        /// <summary>
        /// Removes every mapping of a directory attribute to a user property.
        /// </summary>
        public void ClearAttributeToPropertyDictionary()
        {
            if (AttributeToPropertyDictionary != null && AttributeToPropertyDictionary.Count != 0)
            {
                AttributeToPropertyDictionary = new LantavoStringToStringDictionary();
            }
        }

        /// <summary>
        /// Removes every mapping of a domain group to a role.
        /// </summary>
        public void ClearGroupToRoleDictionary()
        {
            if (GroupToRoleDictionary != null && GroupToRoleDictionary.Count != 0)
            {
                GroupToRoleDictionary = new LantavoStringToStringDictionary();
            }
        }

        /// <summary>
        /// Describes the setting for the log, without the password.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Server=\"{0}\", Container=\"{1}\", User=\"{2}\", SSL={3}", ServerName, Container, UserName, SslUsage);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _serverName = null;
            _container = null;
            _userName = null;
            _password = null;
            _passwordEncrypted = null;
            _passwordPublicKey = null;
            _passwordSalt = null;
            _passwordNonce = null;
            _sslUsage = LantavoSslUsage.Automatically;
            _serverPollingInterval = DefaultServerPollingInterval;
            _allowAuthenticateByCard = false;
            _groupToRoleDictionary = new LantavoStringToStringDictionary();
            _attributeToPropertyDictionary = new LantavoStringToStringDictionary();
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ObjectChanged.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// A map of names to names whose keys are compared regardless of case, as names are in the directory.
        /// </summary>
        [CollectionDataContract(ItemName = "Entry", KeyName = "Key", ValueName = "Value")]
        public class LantavoStringToStringDictionary : Dictionary<string, string>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="LantavoStringToStringDictionary"/> class, empty.
            /// </summary>
            public LantavoStringToStringDictionary()
                : base(StringComparer.OrdinalIgnoreCase)
            {
            }

            /// <summary>
            /// Gets the keys as a list.
            /// </summary>
            public IReadOnlyList<string> GetKeys()
            {
                return new List<string>(Keys);
            }
        }
    }
}
