namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job panel a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanelSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobPanelSubset()
        {
            JobObjectSubsets = new List<LantavoJobObjectSubset>();
        }

        /// <summary>
        /// The job area the panel belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobAreaSubset JobAreaSubset { get; set; }

        /// <summary>
        /// The objects of the panel.
        /// </summary>
        [DataMember]
        public List<LantavoJobObjectSubset> JobObjectSubsets { get; set; }
    }
}
