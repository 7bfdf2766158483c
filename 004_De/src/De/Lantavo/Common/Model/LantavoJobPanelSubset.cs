namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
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
        /// Creates the subset of a job panel with the subsets of its objects.
        /// </summary>
        /// <param name="jobPanel">The job panel.</param>
        /// <param name="jobAreaSubset">The subset of the panel's area.</param>
        public LantavoJobPanelSubset(LantavoJobPanel jobPanel, LantavoJobAreaSubset jobAreaSubset)
        {
            JobAreaSubset = jobAreaSubset;
            JobObjectSubsets = jobPanel.JobObjects.Select(x => new LantavoJobObjectSubset(x, this)).ToList();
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
