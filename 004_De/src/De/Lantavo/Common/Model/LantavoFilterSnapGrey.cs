namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Snaps colours of low saturation to grey.
    /// </summary>
    [DataContract]
    public class LantavoFilterSnapGrey
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterSnapGrey()
        {
            InputSaturationHigh = 255;
            OutputSaturationHigh = 255;
            OutputSaturationMaximum = 255;
        }

        /// <summary>
        /// The saturation below which a colour becomes grey.
        /// </summary>
        [DataMember]
        public byte InputSaturationLow { get; set; }

        /// <summary>
        /// The saturation above which a colour stays as it is.
        /// </summary>
        [DataMember]
        public byte InputSaturationHigh { get; set; }

        /// <summary>
        /// The output saturation at the low input saturation.
        /// </summary>
        [DataMember]
        public byte OutputSaturationLow { get; set; }

        /// <summary>
        /// The output saturation at the high input saturation.
        /// </summary>
        [DataMember]
        public byte OutputSaturationHigh { get; set; }

        /// <summary>
        /// The largest output saturation.
        /// </summary>
        [DataMember]
        public byte OutputSaturationMaximum { get; set; }
    }
}
