namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour separation of a print mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeColorSeparation
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeColorSeparation()
        {
            Tertiary = new LantavoPrintModeTertiary();
            CymkGrayLimit = new LantavoCmykValue();
            CmykColorEnlarge = new LantavoCmykValue();
        }

        /// <summary>
        /// Whether the new separation is used.
        /// </summary>
        [DataMember]
        public bool UseNewSeparationMode { get; set; }

        /// <summary>
        /// The tertiary part.
        /// </summary>
        [DataMember]
        public LantavoPrintModeTertiary Tertiary { get; set; }

        /// <summary>
        /// The limits of the colorants in grey (the property is spelt so by its callers).
        /// </summary>
        [DataMember]
        public LantavoCmykValue CymkGrayLimit { get; set; }

        /// <summary>
        /// The enlargement of the colorants in colour.
        /// </summary>
        [DataMember]
        public LantavoCmykValue CmykColorEnlarge { get; set; }
    }
}
