namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job item a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobItemSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobItemSubset()
        {
            JobFileSubsets = new List<LantavoJobFileSubset>();
        }

        /// <summary>
        /// The id of the job item.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The kind of job.
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// When the job item was created.
        /// </summary>
        [DataMember]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// When the job item was last submitted.
        /// </summary>
        [DataMember]
        public DateTime LastSubmittedAt { get; set; }

        /// <summary>
        /// The job files.
        /// </summary>
        [DataMember]
        public List<LantavoJobFileSubset> JobFileSubsets { get; set; }
    }
}
