namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A new display name for one accounting tier.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTiersNameChanges
    {
        /// <summary>Gets or sets the id of the tier.</summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>Gets or sets the new display name.</summary>
        [DataMember]
        public string DisplayName { get; set; }
    }
}
