namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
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
