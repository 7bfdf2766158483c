namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The new boundaries between the tiers of one group: the colour tiers, or the monochrome tiers
    /// of one colorant.
    /// </summary>
    [DataContract]
    public class LantavoAccountingTiersBoundaryChanges
    {
        /// <summary>
        /// Creates a change without boundaries.
        /// </summary>
        public LantavoAccountingTiersBoundaryChanges()
        {
            Boundaries = new List<double>();
        }

        /// <summary>Gets or sets whether the change is for the colour tiers.</summary>
        [DataMember]
        public bool IsColor { get; set; }

        /// <summary>Gets or sets the colorant of the monochrome tiers the change is for.</summary>
        [DataMember]
        public LantavoColorantColor MonochromeColorant { get; set; }

        /// <summary>Gets or sets the coverages in % at which one tier ends and the next begins, rising.</summary>
        [DataMember]
        public List<double> Boundaries { get; set; }
    }
}
