namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job area a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobAreaSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobAreaSubset()
        {
            JobPanelSubsets = new List<LantavoJobPanelSubset>();
        }

        /// <summary>
        /// Creates the subset of a job area with the subsets of its panels.
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="jobPageSubset">The subset of the area's page.</param>
        public LantavoJobAreaSubset(LantavoJobArea jobArea, LantavoJobPageSubset jobPageSubset)
        {
            JobPageSubset = jobPageSubset;
            TargetId = jobArea.TargetId;
            UsedTargetId = jobArea.UsedTargetId;
            JobPanelSubsets = jobArea.JobPanels.Select(x => new LantavoJobPanelSubset(x, this)).ToList();
        }

        /// <summary>
        /// The job page the area belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobPageSubset JobPageSubset { get; set; }

        /// <summary>
        /// The id of the target the area is printed on.
        /// </summary>
        [DataMember]
        public long TargetId { get; set; }

        /// <summary>
        /// The id of the target that prints the area.
        /// </summary>
        [DataMember]
        public long UsedTargetId { get; set; }

        /// <summary>
        /// The panels of the area.
        /// </summary>
        [DataMember]
        public List<LantavoJobPanelSubset> JobPanelSubsets { get; set; }
    }
}
