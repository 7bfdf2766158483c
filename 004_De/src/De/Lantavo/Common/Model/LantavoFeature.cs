namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A feature of the program that roles grant to users; its key names it in the claims and in the
    /// licence feature mapping.
    /// </summary>
    [DataContract]
    public class LantavoFeature
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the key of the feature.
        /// </summary>
        [DataMember]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the name shown.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets whether the feature is active.
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets whether the feature may be given to and taken from a role; a feature that may
        /// not stays with the roles it was given to.
        /// </summary>
        [DataMember]
        public bool IsReassignable { get; set; }
    }
}
