namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A request to rename accounting tiers and to move the boundaries between them.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTiersChanges
    {
        /// <summary>
        /// Creates an empty request.
        /// </summary>
        public LantavoAccountingTiersChanges()
        {
            NameChanges = new List<LantavoAccountingTiersNameChanges>();
            BoundaryChanges = new List<LantavoAccountingTiersBoundaryChanges>();
        }

        /// <summary>Gets or sets the new names.</summary>
        [DataMember]
        public List<LantavoAccountingTiersNameChanges> NameChanges { get; set; }

        /// <summary>Gets or sets the new boundaries, one change for each group of tiers.</summary>
        [DataMember]
        public List<LantavoAccountingTiersBoundaryChanges> BoundaryChanges { get; set; }
    }
}
