namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;

    /// <summary>
    /// A mailbox: a place files are browsed in, taken from and written to, of a mailbox type, with its
    /// access data and state. The mailboxes are presets of the mailbox manager.
    /// </summary>
    [DataContract]
    public class LantavoMailboxInfo : LantavoListEntry<LantavoMailboxInfo>
    {
        private int _mailboxTypeId;
        private LantavoMailboxGroup _group;
        private string _path;
        private int _port;
        private string _userName;
        private string _password;
        private bool _passwordIsSet;
        private LantavoMailboxStatus _status;
        private bool _canBeWritten = true;
        private bool _canBeCleaned = true;
        private LantavoMailboxObject _defaultScanTargetFolder;
        private string _cloudServicesProxyAddress;
        private string _localCallbackAddress;
        private Uri _directAuthorizationCompletedCallbackUrl;
        private LantavoEmailAddressMode _emailRecipientMode;
        private string _userSid;

        /// <summary>
        /// Creates an empty mailbox (for serialization).
        /// </summary>
        public LantavoMailboxInfo()
        {
        }

        /// <summary>
        /// Creates a mailbox of a type.
        /// </summary>
        /// <param name="mailboxType">The type of the mailbox.</param>
        public LantavoMailboxInfo(LantavoMailboxType mailboxType)
        {
            if (mailboxType == null)
            {
                throw new ArgumentNullException(nameof(mailboxType));
            }

            _mailboxTypeId = mailboxType.MailboxTypeId;
            _group = mailboxType.Group;
            DisplayName = mailboxType.DisplayName;
        }

        /// <summary>
        /// Creates a copy of a mailbox.
        /// </summary>
        /// <param name="source">The mailbox copied.</param>
        public LantavoMailboxInfo(LantavoMailboxInfo source)
        {
            CopyContentFrom(source, true);
        }

        /// <summary>
        /// Creates a mailbox.
        /// </summary>
        /// <param name="mailboxTypeId">The id of its type.</param>
        /// <param name="displayName">The name shown.</param>
        /// <param name="isActive">Whether it is in use.</param>
        /// <param name="group">What it is for.</param>
        /// <param name="path">Its path.</param>
        public LantavoMailboxInfo(int mailboxTypeId, string displayName, bool isActive, LantavoMailboxGroup group, string path)
        {
            _mailboxTypeId = mailboxTypeId;
            DisplayName = displayName;
            IsActive = isActive;
            _group = group;
            _path = path;
        }

        /// <summary>Gets or sets the id of the mailbox type.</summary>
        [DataMember]
        public int MailboxTypeId
        {
            get { return _mailboxTypeId; }
            set { SetValue(ref _mailboxTypeId, value, nameof(MailboxTypeId)); }
        }

        /// <summary>Gets or sets what the mailbox is for.</summary>
        [DataMember]
        public LantavoMailboxGroup Group
        {
            get { return _group; }
            set { SetValue(ref _group, value, nameof(Group)); }
        }

        /// <summary>Gets or sets the path of the mailbox (folder, share or address).</summary>
        [DataMember]
        public string Path
        {
            get { return _path; }
            set { SetValue(ref _path, value, nameof(Path)); }
        }

        /// <summary>Gets or sets the port the mailbox is reached on.</summary>
        [DataMember]
        public int Port
        {
            get { return _port; }
            set { SetValue(ref _port, value, nameof(Port)); }
        }

        /// <summary>Gets or sets the user name of the access.</summary>
        [DataMember]
        public string UserName
        {
            get { return _userName; }
            set { SetValue(ref _userName, value, nameof(UserName)); }
        }

        /// <summary>Gets or sets the password of the access.</summary>
        [DataMember]
        public string Password
        {
            get { return _password; }
            set { SetValue(ref _password, value, nameof(Password)); }
        }

        /// <summary>Gets or sets whether a password is stored (the clients are not given it).</summary>
        [DataMember]
        public bool PasswordIsSet
        {
            get { return _passwordIsSet; }
            set { SetValue(ref _passwordIsSet, value, nameof(PasswordIsSet)); }
        }

        /// <summary>Gets or sets the state of the mailbox.</summary>
        [DataMember]
        public LantavoMailboxStatus Status
        {
            get { return _status; }
            set { SetValue(ref _status, value, nameof(Status)); }
        }

        /// <summary>Gets or sets whether files can be written into the mailbox.</summary>
        [DataMember]
        public bool CanBeWritten
        {
            get { return _canBeWritten; }
            set { SetValue(ref _canBeWritten, value, nameof(CanBeWritten)); }
        }

        /// <summary>Gets or sets whether the mailbox can be emptied.</summary>
        [DataMember]
        public bool CanBeCleaned
        {
            get { return _canBeCleaned; }
            set { SetValue(ref _canBeCleaned, value, nameof(CanBeCleaned)); }
        }

        /// <summary>Gets or sets the folder scans go to by default (the root, once resolved).</summary>
        [DataMember]
        public LantavoMailboxObject DefaultScanTargetFolder
        {
            get { return _defaultScanTargetFolder; }
            set { SetValue(ref _defaultScanTargetFolder, value, nameof(DefaultScanTargetFolder)); }
        }

        /// <summary>Gets or sets the address of the proxy cloud mailboxes log on through.</summary>
        [DataMember]
        public string CloudServicesProxyAddress
        {
            get { return _cloudServicesProxyAddress; }
            set { SetValue(ref _cloudServicesProxyAddress, value, nameof(CloudServicesProxyAddress)); }
        }

        /// <summary>Gets or sets the server address an OAuth 2 authorization code is handed to.</summary>
        [DataMember]
        public string LocalCallbackAddress
        {
            get { return _localCallbackAddress; }
            set { SetValue(ref _localCallbackAddress, value, nameof(LocalCallbackAddress)); }
        }

        /// <summary>Gets or sets the server address shown when an authorization is complete ({0}: the request id).</summary>
        [DataMember]
        public Uri DirectAuthorizationCompletedCallbackUrl
        {
            get { return _directAuthorizationCompletedCallbackUrl; }
            set { SetValue(ref _directAuthorizationCompletedCallbackUrl, value, nameof(DirectAuthorizationCompletedCallbackUrl)); }
        }

        /// <summary>Gets or sets where an e-mail mailbox takes the recipient of a scan from.</summary>
        [DataMember]
        public LantavoEmailAddressMode EmailRecipientMode
        {
            get { return _emailRecipientMode; }
            set { SetValue(ref _emailRecipientMode, value, nameof(EmailRecipientMode)); }
        }

        /// <summary>Gets or sets the SID of the user who created the mailbox ("-1" for the system).</summary>
        [DataMember]
        public string UserSid
        {
            get { return _userSid; }
            set { SetValue(ref _userSid, value, nameof(UserSid)); }
        }

        /// <summary>
        /// Takes over the content of a mailbox of the same type; false (and nothing taken) for another type.
        /// </summary>
        /// <param name="source">The mailbox copied.</param>
        public bool CopyContentFrom(LantavoMailboxInfo source)
        {
            if (source == null || source.MailboxTypeId != MailboxTypeId)
            {
                return false;
            }

            CopyContentFrom(source, true);
            return true;
        }

        /// <summary>
        /// Tells whether another mailbox of the collection has the same name shown.
        /// </summary>
        /// <param name="mailboxes">The mailboxes.</param>
        public bool CollectionContainsEqualElement(IEnumerable<LantavoMailboxInfo> mailboxes)
        {
            return mailboxes != null && mailboxes.Any(x => x != null && x.Id != Id && string.Equals(x.DisplayName, DisplayName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
