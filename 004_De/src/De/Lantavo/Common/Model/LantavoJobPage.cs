namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A page of a job file with the areas printed from it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPage : ILantavoJobCreationListItem
    {
        /// <summary>
        /// Creates a page without areas.
        /// </summary>
        public LantavoJobPage()
        {
            JobAreas = new List<LantavoJobArea>();
        }

        /// <summary>
        /// The id of the page.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The file the page belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobFile JobFile { get; set; }

        /// <summary>
        /// The title of the page.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// The zero-based index of the page in its file.
        /// </summary>
        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// The one-based number shown for the page.
        /// </summary>
        [DataMember]
        public int DisplayNumber { get; set; }

        /// <summary>
        /// The name shown for the page.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The areas of the page.
        /// </summary>
        [DataMember]
        public List<LantavoJobArea> JobAreas { get; set; }

        /// <summary>
        /// Whether only the inked area of the page is printed.
        /// </summary>
        [DataMember]
        public bool IsInkedArea { get; set; }

        /// <summary>
        /// The job the page belongs to, through its file; setting it puts the page's file into that job.
        /// </summary>
        public LantavoJobItem JobItem
        {
            get { return JobFile?.JobItem; }
            set { JobFile.JobItem = value; }
        }

        /// <summary>
        /// The details of the page as its file's detection found them; null while the file has no details.
        /// </summary>
        public LantavoPageDetail PageDetail
        {
            get { return JobFile?.FileDetail?.GetPageDetailByIndex(PageIndex); }
        }

        /// <summary>
        /// Gives the statuses of the objects of the page's areas, combined.
        /// </summary>
        public LantavoProcessingStatuses GetStatuses()
        {
            return JobAreas.SelectMany(x => x.JobPanels).SelectMany(x => x.JobObjects)
                .Aggregate(LantavoProcessingStatuses.None, (statuses, x) => statuses | x.Status);
        }
    }
}
