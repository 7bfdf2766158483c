namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a job file a queue list shows.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobFileSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoJobFileSubset()
        {
            JobPageSubsets = new List<LantavoJobPageSubset>();
        }

        /// <summary>
        /// The id of the job file.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The job item the file belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobItemSubset JobItemSubset { get; set; }

        /// <summary>
        /// The fingerprint of the file's content.
        /// </summary>
        [DataMember]
        public string FileFingerprint { get; set; }

        /// <summary>
        /// The size of the file.
        /// </summary>
        [DataMember]
        public long FileSizeInBytes { get; set; }

        /// <summary>
        /// The file's path in the file pool.
        /// </summary>
        [DataMember]
        public string FilePoolFileName { get; set; }

        /// <summary>
        /// The status of the file's scan.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses ScanStatus { get; set; }

        /// <summary>
        /// The pages of the file.
        /// </summary>
        [DataMember]
        public List<LantavoJobPageSubset> JobPageSubsets { get; set; }
    }
}
