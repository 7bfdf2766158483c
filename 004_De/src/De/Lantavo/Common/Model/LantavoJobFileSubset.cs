namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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
        /// Creates the subset of a job file with the subsets of its pages.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        /// <param name="jobItemSubset">The subset of the file's job item.</param>
        public LantavoJobFileSubset(LantavoJobFile jobFile, LantavoJobItemSubset jobItemSubset)
        {
            Id = jobFile.Id;
            JobItemSubset = jobItemSubset;
            FileFingerprint = jobFile.FileFingerprint;
            FileSizeInBytes = jobFile.FileDetail?.FileSizeInBytes ?? 0;
            ScanStatus = jobFile.ScanStatus;
            ScanFinishedAt = jobFile.ScanFinishedAt;
            JobPageSubsets = jobFile.JobPages.Select(x => new LantavoJobPageSubset(x, this)).ToList();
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

        /// <summary>
        /// When the file's scan finished.
        /// </summary>
        [DataMember]
        public DateTime? ScanFinishedAt { get; set; }
    }
}
