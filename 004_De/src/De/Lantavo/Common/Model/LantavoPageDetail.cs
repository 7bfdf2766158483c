namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What size detection found out about one page of a file.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoRasterPageDetail))]
    [KnownType(typeof(LantavoPostscriptPageDetail))]
    [KnownType(typeof(LantavoPdfPageDetail))]
    [KnownType(typeof(LantavoHpglPageDetail))]
    public abstract class LantavoPageDetail
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        protected LantavoPageDetail()
        {
            Size = new LantavoMillimeterSize();
            InkedArea = new LantavoMillimeterRectangle();
        }

        /// <summary>
        /// The file the page belongs to; set by the file detail when the page is looked up, not serialized.
        /// </summary>
        public LantavoFileDetail FileDetail { get; set; }

        /// <summary>
        /// The index of the page in the file.
        /// </summary>
        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// The size of the page.
        /// </summary>
        [DataMember]
        public LantavoMillimeterSize Size { get; set; }

        /// <summary>
        /// The colour of the page.
        /// </summary>
        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// The name of the engine's cache of the detection pass; empty for none.
        /// </summary>
        [DataMember]
        public string ScanPassCache { get; set; }

        /// <summary>
        /// The title of the page; empty for none.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// The part of the page that holds ink.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle InkedArea { get; set; }

        /// <summary>
        /// The preview image of the page; empty for none.
        /// </summary>
        [DataMember]
        public string PreviewImageFile { get; set; }

        /// <summary>
        /// Takes over what a later detection found out about the same page, so that whoever holds this page
        /// sees the new data; the file detail the page belongs to stays.
        /// </summary>
        /// <param name="pageDetail">The page as the later detection gave it.</param>
        public virtual void Merge(LantavoPageDetail pageDetail)
        {
            if (pageDetail == null)
            {
                throw new ArgumentNullException(nameof(pageDetail));
            }

            PageIndex = pageDetail.PageIndex;
            Size = pageDetail.Size;
            ColorMode = pageDetail.ColorMode;
            ScanPassCache = pageDetail.ScanPassCache;
            Title = pageDetail.Title;
            InkedArea = pageDetail.InkedArea;
            PreviewImageFile = pageDetail.PreviewImageFile;
        }

        /// <summary>
        /// Runs an action on the page while it is detached from its file detail (so that it can be sent on
        /// its own), and attaches it again afterwards.
        /// </summary>
        /// <param name="action">The action; it gets the page and its index among the pages of the file detail (its
        /// <see cref="PageIndex"/> when it is not linked to one, as a page the size detection just added).</param>
        public void ExecuteWithoutParent(Action<LantavoPageDetail, int> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var parent = FileDetail;
            int index = parent?.PageDetails?.IndexOf(this) ?? PageIndex;
            FileDetail = null;
            try
            {
                action(this, index);
            }
            finally
            {
                FileDetail = parent;
            }
        }
    }
}
