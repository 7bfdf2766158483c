namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A part of a job page that is printed or written with its own settings.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobArea
    {
        /// <summary>
        /// Creates an area covering nothing.
        /// </summary>
        public LantavoJobArea()
        {
            RequestedFeederMediaSizeId = -1;
            PrintSetting = new LantavoPrintSetting();
            PanelSetting = new LantavoPanelSetting();
            EffectiveScalingPlacement = new LantavoEffectiveScalingPlacement();
            Finishing = new LantavoFinishingSetting();
            MediaIdentifier = new LantavoMediaIdentifier();
            UsedMediaIdentifier = new LantavoMediaIdentifier();
            JobPanels = new List<LantavoJobPanel>();
            AbsoluteRectangle = new LantavoMillimeterRectangle();
        }

        /// <summary>
        /// The page the area belongs to.
        /// </summary>
        [DataMember]
        public LantavoJobPage JobPage { get; set; }

        /// <summary>
        /// The area on its page in millimetres.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle AbsoluteRectangle { get; set; }

        /// <summary>
        /// The print quality of the area.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>
        /// The media size the job asks for; -1 to let the server find one.
        /// </summary>
        [DataMember]
        public long RequestedFeederMediaSizeId { get; set; }

        /// <summary>
        /// The kind of feeder the job asks for; Undefined for any.
        /// </summary>
        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }

        /// <summary>
        /// Whether the wastage limit of the printer is ignored for this area.
        /// </summary>
        [DataMember]
        public bool IgnoreWastage { get; set; }

        /// <summary>
        /// The print (nesting) settings.
        /// </summary>
        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        /// <summary>
        /// How the area is split into panels.
        /// </summary>
        [DataMember]
        public LantavoPanelSetting PanelSetting { get; set; }

        /// <summary>
        /// The scaling and placement the area ends up with.
        /// </summary>
        [DataMember]
        public LantavoEffectiveScalingPlacement EffectiveScalingPlacement { get; set; }

        /// <summary>
        /// The folding and exit tray.
        /// </summary>
        [DataMember]
        public LantavoFinishingSetting Finishing { get; set; }

        /// <summary>
        /// The media the job asks for, directly or by tag.
        /// </summary>
        [DataMember]
        public LantavoMediaIdentifier MediaIdentifier { get; set; }

        /// <summary>
        /// The media the area is printed on.
        /// </summary>
        [DataMember]
        public LantavoMediaIdentifier UsedMediaIdentifier { get; set; }

        /// <summary>
        /// The panels of the area.
        /// </summary>
        [DataMember]
        public List<LantavoJobPanel> JobPanels { get; set; }
    }
}
