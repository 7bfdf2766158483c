namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A role of the user accounting; it grants its features to the users that have it.
    /// </summary>
    [DataContract]
    public class LantavoRole
    {
        /// <summary>
        /// The name of the role of the guest.
        /// </summary>
        public const string ROLENAME_GUEST = "Guest";

        /// <summary>
        /// The name of the role of the administrators.
        /// </summary>
        public const string ROLENAME_ADMINISTRATOR = "Administrator";

        /// <summary>
        /// The name of the role of the service technicians.
        /// </summary>
        public const string ROLENAME_SERVICETECHNICIAN = "ServiceTechnician";

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoRole"/> class.
        /// </summary>
        public LantavoRole()
        {
            Features = new List<LantavoFeature>();
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the role.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets whether the role may be renamed.
        /// </summary>
        [DataMember]
        public bool AllowRename { get; set; }

        /// <summary>
        /// Gets or sets whether the role may be deleted.
        /// </summary>
        [DataMember]
        public bool AllowDelete { get; set; }

        /// <summary>
        /// Gets or sets whether the role is deleted.
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets when the role was deactivated; null while it is active.
        /// </summary>
        [DataMember]
        public DateTime? DeactivatedAt { get; set; }

        /// <summary>
        /// Gets or sets the features the role grants.
        /// </summary>
        [DataMember]
        public ICollection<LantavoFeature> Features { get; set; }

        /// <summary>
        /// Takes over the content of another role (not its id nor what may be renamed or deleted).
        /// </summary>
        /// <param name="other">The role to copy from.</param>
        /// <param name="deepCopy">Whether the features are taken over too.</param>
        public void CopyContentFrom(LantavoRole other, bool deepCopy)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            DisplayName = other.DisplayName;
            IsDeleted = other.IsDeleted;
            DeactivatedAt = other.DeactivatedAt;
            if (deepCopy)
            {
                Features = other.Features?.ToList() ?? new List<LantavoFeature>();
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Features = new List<LantavoFeature>();
        }
    }
}
