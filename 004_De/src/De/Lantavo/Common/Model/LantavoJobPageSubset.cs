namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job page a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPageSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobPageSubset()
        {
            JobAreaSubsets = new List<LantavoJobAreaSubset>();
        }

        /// <summary>
        /// Creates the subset of a job page with the subsets of its areas.
        /// </summary>
        /// <param name="jobPage">The job page.</param>
        /// <param name="jobFileSubset">The subset of the page's file.</param>
        public LantavoJobPageSubset(LantavoJobPage jobPage, LantavoJobFileSubset jobFileSubset)
        {
            JobFileSubset = jobFileSubset;
            JobAreaSubsets = jobPage.JobAreas.Select(x => new LantavoJobAreaSubset(x, this)).ToList();
        }

        /// <summary>
        /// The job file the page belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobFileSubset JobFileSubset { get; set; }

        /// <summary>
        /// The areas of the page.
        /// </summary>
        [DataMember]
        public List<LantavoJobAreaSubset> JobAreaSubsets { get; set; }
    }
}
