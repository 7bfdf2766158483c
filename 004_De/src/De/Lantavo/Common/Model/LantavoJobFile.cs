namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A file of a job with its pages; a scan job's file also carries the scan setting.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobFile : ILantavoJobCreationListItem
    {
        private static readonly string[] StoredMemberNames = { nameof(ScanSetting) };

        /// <summary>
        /// Creates a file without pages.
        /// </summary>
        public LantavoJobFile()
        {
            JobPages = new List<LantavoJobPage>();
        }

        /// <summary>
        /// The id of the file.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The job the file belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobItem JobItem { get; set; }

        /// <summary>
        /// The name shown for the file.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The name of the file as it was submitted.
        /// </summary>
        [DataMember]
        public string OriginalFileName { get; set; }

        /// <summary>
        /// The fingerprint of the file's content.
        /// </summary>
        [DataMember]
        public string FileFingerprint { get; set; }

        /// <summary>
        /// What the size detection found in the file; null for a template.
        /// </summary>
        [DataMember]
        public LantavoFileDetail FileDetail { get; set; }

        /// <summary>
        /// The pages of the file.
        /// </summary>
        [DataMember]
        public List<LantavoJobPage> JobPages { get; set; }

        /// <summary>
        /// The processing status of a scan job's file.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses ScanStatus { get; set; }

        /// <summary>
        /// When scanning the file finished; null until then.
        /// </summary>
        [DataMember]
        public DateTime? ScanFinishedAt { get; set; }

        /// <summary>
        /// The scan setting of a scan job's file; null for a printed file.
        /// </summary>
        [DataMember]
        public LantavoScanSetting ScanSetting { get; set; }

        /// <summary>
        /// The scan setting as the job database keeps it (<see cref="LantavoStoredMembers"/>); not sent.
        /// </summary>
        public string StoredMembers
        {
            get { return LantavoStoredMembers.Write(this, StoredMemberNames); }
            set { LantavoStoredMembers.Read(this, value, StoredMemberNames); }
        }

        /// <summary>
        /// Gives the objects of all pages of the file.
        /// </summary>
        public IEnumerable<LantavoJobObject> AllJobObjects()
        {
            return JobPages.SelectMany(x => x.JobAreas).SelectMany(x => x.JobPanels).SelectMany(x => x.JobObjects);
        }

        /// <summary>
        /// Hands the providers to every area of the file's pages.
        /// </summary>
        /// <param name="providers">The providers.</param>
        public void SetProvidersRecursively(ILantavoProviders providers)
        {
            foreach (var jobArea in JobPages.SelectMany(x => x.JobAreas))
            {
                jobArea.Providers = providers;
            }
        }
    }
}
