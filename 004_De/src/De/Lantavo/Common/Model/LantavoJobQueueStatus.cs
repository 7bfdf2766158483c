namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The size of a job queue and whether it exceeds its quota.
    /// </summary>
    [DataContract]
    public class LantavoJobQueueStatus
    {
        /// <summary>
        /// The number of jobs in the queue.
        /// </summary>
        [DataMember]
        public int NumberOfJobs { get; set; }

        /// <summary>
        /// The size of the queue's files in bytes.
        /// </summary>
        [DataMember]
        public long TotalFileSize { get; set; }

        /// <summary>
        /// Whether the queue exceeds its quota.
        /// </summary>
        [DataMember]
        public bool QueueOverQuota { get; set; }
    }
}
