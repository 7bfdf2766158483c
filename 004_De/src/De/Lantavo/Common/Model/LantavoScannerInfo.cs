namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// An installed scanner as the graphics engine drives it.
    /// </summary>
    [DataContract]
    public class LantavoScannerInfo
    {
        /// <summary>
        /// Creates the object with an empty description and size.
        /// </summary>
        public LantavoScannerInfo()
        {
            ScannerDescription = new LantavoScannerDescription();
            MaximumSize = new LantavoMillimeterExtent();
        }

        /// <summary>
        /// The index of the scanner at the engine.
        /// </summary>
        [DataMember]
        public int ScannerIndex { get; set; }

        /// <summary>
        /// How the scanner is shown.
        /// </summary>
        [DataMember]
        public LantavoScannerDescription ScannerDescription { get; set; }

        /// <summary>
        /// The colour depth of the scanner in bits per pixel.
        /// </summary>
        [DataMember]
        public int ColorDepth { get; set; }

        /// <summary>
        /// The widths in millimetres the scanner detects; null for a scanner that detects any width.
        /// </summary>
        [DataMember]
        public List<double> WidthList { get; set; }

        /// <summary>
        /// The largest sheet the scanner takes in millimetres (X the width, Y the length).
        /// </summary>
        [DataMember]
        public LantavoMillimeterExtent MaximumSize { get; set; }
    }
}
