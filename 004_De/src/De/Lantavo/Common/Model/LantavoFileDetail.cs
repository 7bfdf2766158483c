namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// What size detection found out about a file: its type, its pages and where it lies in the file pool.
    /// </summary>
    [DataContract]
    public class LantavoFileDetail
    {
        private static readonly string[] StoredMemberNames = { nameof(PageDetails) };

        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFileDetail()
        {
            PageDetails = new List<LantavoPageDetail>();
        }

        /// <summary>
        /// The name of the file as it was sent.
        /// </summary>
        [DataMember]
        public string OriginalFileName { get; set; }

        /// <summary>
        /// The file in the server's file pool.
        /// </summary>
        [DataMember]
        public string FilePoolFileName { get; set; }

        /// <summary>
        /// The fingerprint of the content.
        /// </summary>
        [DataMember]
        public string FileFingerprint { get; set; }

        /// <summary>
        /// The size of the file in bytes.
        /// </summary>
        [DataMember]
        public long FileSizeInBytes { get; set; }

        /// <summary>
        /// When the file in the pool was last written.
        /// </summary>
        [DataMember]
        public DateTime FilePoolFileLastModified { get; set; }

        /// <summary>
        /// The client that sent the file.
        /// </summary>
        [DataMember]
        public Guid UploaderClientId { get; set; }

        /// <summary>
        /// The type of the file.
        /// </summary>
        [DataMember]
        public LantavoFileType FileType { get; set; }

        /// <summary>
        /// The format of a raster file.
        /// </summary>
        [DataMember]
        public LantavoImageDataFormat ImageDataFormat { get; set; }

        /// <summary>
        /// The number of pages of the file.
        /// </summary>
        [DataMember]
        public int TotalNumberOfPages { get; set; }

        /// <summary>
        /// The pages found so far.
        /// </summary>
        [DataMember]
        public List<LantavoPageDetail> PageDetails { get; set; }

        /// <summary>
        /// The page details as the job database keeps them (<see cref="LantavoStoredMembers"/>); not sent.
        /// </summary>
        public string StoredMembers
        {
            get { return LantavoStoredMembers.Write(this, StoredMemberNames); }
            set { LantavoStoredMembers.Read(this, value, StoredMemberNames); }
        }

        /// <summary>
        /// The page with an index; null when it was not found (yet).
        /// </summary>
        /// <param name="pageIndex">The index of the page in the file.</param>
        public LantavoPageDetail GetPageDetailByIndex(int pageIndex)
        {
            var pageDetail = PageDetails?.FirstOrDefault(page => page.PageIndex == pageIndex);
            if (pageDetail != null)
            {
                pageDetail.FileDetail = this;
            }

            return pageDetail;
        }
    }
}
