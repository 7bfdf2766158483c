namespace De.Lantavo.Common.Model
{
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
    }
}
