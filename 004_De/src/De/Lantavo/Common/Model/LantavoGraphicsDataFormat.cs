namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The format of the image rows the graphics engine streams (a scan or a preview).
    /// </summary>
    [DataContract]
    public class LantavoGraphicsDataFormat
    {
        /// <summary>
        /// Creates the object with an empty size and resolution.
        /// </summary>
        public LantavoGraphicsDataFormat()
        {
            Resolution = new LantavoResolution();
            Size = new LantavoPixelSize();
        }

        /// <summary>
        /// Whether the rows hold RGB (three bytes a pixel); otherwise one grey byte a pixel.
        /// </summary>
        [DataMember]
        public bool IsColor { get; set; }

        /// <summary>
        /// The resolution of the image.
        /// </summary>
        [DataMember]
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// The size of the image in pixels.
        /// </summary>
        [DataMember]
        public LantavoPixelSize Size { get; set; }

        /// <summary>
        /// The bytes of one row.
        /// </summary>
        [DataMember]
        public int BytesPerLine { get; set; }
    }
}
