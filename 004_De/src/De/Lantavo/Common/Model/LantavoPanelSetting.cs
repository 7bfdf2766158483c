namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a job area is split into panels.
    /// </summary>
    [DataContract]
    public class LantavoPanelSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPanelSetting()
        {
        }

        /// <summary>
        /// How the area is split across the media.
        /// </summary>
        [DataMember]
        public LantavoPanelMode HorizontalPanelMode { get; set; }

        /// <summary>
        /// The width of a panel in millimetres.
        /// </summary>
        [DataMember]
        public double PanelWidth { get; set; }

        /// <summary>
        /// The number of panels across the media.
        /// </summary>
        [DataMember]
        public int HorizontalCount { get; set; }
    }
}
