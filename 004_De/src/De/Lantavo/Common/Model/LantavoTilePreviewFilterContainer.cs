namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings a tiled preview is rendered with, as the job will print them.
    /// </summary>
    [DataContract]
    public class LantavoTilePreviewFilterContainer
    {
        /// <summary>
        /// The print quality setting, which gives the colour space of the colour management; null for
        /// the default.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>
        /// The HPGL setting of the file; null for none.
        /// </summary>
        [DataMember]
        public LantavoHpglSetting HpglSetting { get; set; }

        /// <summary>
        /// The PostScript setting of the file; null for none.
        /// </summary>
        [DataMember]
        public LantavoPsSetting PsSetting { get; set; }

        /// <summary>
        /// The id of the stamp preset the preview shows; no stamp when no active preset has it.
        /// </summary>
        [DataMember]
        public int StampId { get; set; }
    }
}
