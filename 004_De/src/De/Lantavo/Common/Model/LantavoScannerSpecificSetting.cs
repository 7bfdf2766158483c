namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The scanner's own settings a scan quality preset carries.
    /// </summary>
    [DataContract]
    public class LantavoScannerSpecificSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoScannerSpecificSetting()
        {
        }

        /// <summary>
        /// The kind of original.
        /// </summary>
        [DataMember]
        public LantavoDorrelorScanOriginalType DorrelorScanOriginalType { get; set; }

        /// <summary>
        /// Whether the scanner finds the black and white threshold itself.
        /// </summary>
        [DataMember]
        public bool AutomaticThresholdMode { get; set; }

        /// <summary>
        /// The black and white threshold.
        /// </summary>
        [DataMember]
        public int Threshold { get; set; }

        /// <summary>
        /// The sharpness.
        /// </summary>
        [DataMember]
        public int Sharpness { get; set; }

        /// <summary>
        /// Whether the scanner removes the background.
        /// </summary>
        [DataMember]
        public bool RemoveBackground { get; set; }

        /// <summary>
        /// Whether the scanner removes speckles.
        /// </summary>
        [DataMember]
        public bool Despeckle { get; set; }
    }
}
