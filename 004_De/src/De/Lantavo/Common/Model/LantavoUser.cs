namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A user of the system, local or from the domain. The roles, the accounting tag and the secrets come with the user accounting.
    /// </summary>
    [DataContract]
    public class LantavoUser : LantavoPasswordAccountingBase
    {
        /// <summary>
        /// The name of the built-in administrator.
        /// </summary>
        public const string USERNAME_ADMINISTRATOR = "Administrator";

        /// <summary>
        /// The name of the guest user.
        /// </summary>
        public const string USERNAME_GUEST = "Guest";

        /// <summary>
        /// The name of the service user, which only the service technicians use.
        /// </summary>
        public const string USERNAME_SERVICE = "Service";

        private int _id;
        private string _sid;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _distinguishedName;
        private bool _isLocal;
        private string _cardNumber;
        private bool _allowAuthenticateByCard;
        private DateTime? _createdAt;
        private DateTime? _deactivatedAt;
        private DateTime? _deletedAt;
        private ICollection<LantavoRole> _roles;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoUser"/> class with its defaults.
        /// </summary>
        public LantavoUser()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the security id: a domain user's, or a stored local user's id in decimal (as the user accounting
        /// looks a local user up by it) where none is set.
        /// </summary>
        [DataMember]
        public string Sid
        {
            get { return _sid ?? (IsLocal && Id > 0 ? Id.ToString(CultureInfo.InvariantCulture) : null); }
            set { _sid = value; }
        }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        [DataMember]
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        [DataMember]
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        [DataMember]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        /// <summary>
        /// Gets or sets the distinguished name of a domain user.
        /// </summary>
        [DataMember]
        public string DistinguishedName
        {
            get { return _distinguishedName; }
            set { _distinguishedName = value; }
        }

        /// <summary>
        /// Gets or sets whether the user may log on: whether <see cref="DeactivatedAt"/> is unset (clearing it
        /// marks the user deactivated now, unless it already is).
        /// </summary>
        [DataMember]
        public bool IsActive
        {
            get { return _deactivatedAt == null; }
            set { _deactivatedAt = value ? (DateTime?)null : _deactivatedAt ?? DateTime.Now; }
        }

        /// <summary>
        /// Gets or sets whether the user is a local user of the system.
        /// </summary>
        [DataMember]
        public bool IsLocal
        {
            get { return _isLocal; }
            set { _isLocal = value; }
        }

        /// <summary>
        /// Gets or sets the number of the user's card.
        /// </summary>
        [DataMember]
        public string CardNumber
        {
            get { return _cardNumber; }
            set { _cardNumber = value; }
        }

        /// <summary>
        /// Gets or sets whether the user may log on with the card.
        /// </summary>
        [DataMember]
        public bool AllowAuthenticateByCard
        {
            get { return _allowAuthenticateByCard; }
            set { _allowAuthenticateByCard = value; }
        }

        /// <summary>
        /// Gets or sets when the user was created.
        /// </summary>
        [DataMember]
        public DateTime? CreatedAt
        {
            get { return _createdAt; }
            set { _createdAt = value; }
        }

        /// <summary>
        /// Gets or sets when the user was deactivated.
        /// </summary>
        [DataMember]
        public DateTime? DeactivatedAt
        {
            get { return _deactivatedAt; }
            set { _deactivatedAt = value; }
        }

        /// <summary>
        /// Gets or sets when the user was deleted.
        /// </summary>
        [DataMember]
        public DateTime? DeletedAt
        {
            get { return _deletedAt; }
            set { _deletedAt = value; }
        }

        /// <summary>
        /// Gets or sets the roles of the user.
        /// </summary>
        [DataMember]
        public ICollection<LantavoRole> Roles
        {
            get { return _roles; }
            set { _roles = value; }
        }

        /// <summary>
        /// Gets the features the user's roles grant, those of deleted and deactivated roles left out,
        /// each key once.
        /// </summary>
        /// <returns>The features.</returns>
        public ICollection<LantavoFeature> GetFeatures()
        {
            return (_roles ?? Enumerable.Empty<LantavoRole>())
                .Where(role => !role.IsDeleted && role.DeactivatedAt == null)
                .SelectMany(role => role.Features ?? Enumerable.Empty<LantavoFeature>())
                .GroupBy(feature => feature.Key)
                .Select(group => group.First())
                .ToList();
        }

        /// <summary>
        /// Gets a comparer of users by their id.
        /// </summary>
        public static IEqualityComparer<LantavoUser> IdComparer { get; } = new LantavoUserIdComparer();

        /// <summary>
        /// Gets or sets whether the user is deleted: whether <see cref="DeletedAt"/> is set (setting it marks
        /// the user deleted now, unless it already is).
        /// </summary>
        [DataMember]
        public bool IsDeleted
        {
            get { return _deletedAt != null; }
            set { _deletedAt = value ? _deletedAt ?? DateTime.Now : (DateTime?)null; }
        }

        /// <summary>
        /// Gets or sets the language of the user's clients (a culture name); empty for the server's.
        /// </summary>
        [DataMember]
        public string Language { get; set; }

        /// <summary>
        /// Takes over the content of another user: its values and, unless they are kept, its salts and secrets.
        /// Not its id nor its roles, which the user accounting sets from the database; a user has no content
        /// beyond these, so a deep and a shallow copy are the same.
        /// </summary>
        /// <param name="other">The user to copy from.</param>
        /// <param name="deep">Whether referenced content is taken over too.</param>
        /// <param name="keepSecureData">Whether this user keeps its own salts and secrets.</param>
        public void CopyContentFrom(LantavoUser other, bool deep, bool keepSecureData = false)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            Sid = other.Sid;
            DisplayName = other.DisplayName;
            FirstName = other.FirstName;
            LastName = other.LastName;
            Email = other.Email;
            DistinguishedName = other.DistinguishedName;
            IsLocal = other.IsLocal;
            CardNumber = other.CardNumber;
            AllowAuthenticateByCard = other.AllowAuthenticateByCard;
            Language = other.Language;
            CreatedAt = other.CreatedAt ?? CreatedAt;
            DeactivatedAt = other.DeactivatedAt;
            DeletedAt = other.DeletedAt;
            if (!keepSecureData)
            {
                ServerAuthenticationSalt = other.ServerAuthenticationSalt;
                ServerAuthenticationSecret = other.ServerAuthenticationSecret;
                ClientAuthenticationSalt = other.ClientAuthenticationSalt;
                ClientAuthenticationSecret = other.ClientAuthenticationSecret;
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _id = 0;
            _sid = null;
            DisplayName = null;
            _firstName = null;
            _lastName = null;
            _email = null;
            _distinguishedName = null;
            _isLocal = false;
            _cardNumber = null;
            _allowAuthenticateByCard = false;
            _createdAt = null;
            _deactivatedAt = null;
            _deletedAt = null;
            _roles = new List<LantavoRole>();
        }

        private sealed class LantavoUserIdComparer : IEqualityComparer<LantavoUser>
        {
            public bool Equals(LantavoUser x, LantavoUser y)
            {
                return ReferenceEquals(x, y) || x != null && y != null && x.Id == y.Id;
            }

            public int GetHashCode(LantavoUser obj)
            {
                return obj?.Id ?? 0;
            }
        }
    }
}
