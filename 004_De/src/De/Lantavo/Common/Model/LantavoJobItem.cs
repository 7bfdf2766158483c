namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A print or scan job.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItem
    {
        /// <summary>
        /// Creates a job without files.
        /// </summary>
        public LantavoJobItem()
        {
            JobFiles = new List<LantavoJobFile>();
        }

        /// <summary>
        /// The id of the job.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The kind of job.
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// The files of the job.
        /// </summary>
        [DataMember]
        public List<LantavoJobFile> JobFiles { get; set; }
    }
}
