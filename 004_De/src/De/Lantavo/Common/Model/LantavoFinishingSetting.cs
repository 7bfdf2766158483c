namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The finishing of a job area: folding and exit tray.
    /// </summary>
    [DataContract]
    public class LantavoFinishingSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFinishingSetting()
        {
            ExitTray = LantavoExitTrayLocation.Default;
        }

        /// <summary>
        /// The id of the folding preset.
        /// </summary>
        [DataMember]
        public int FoldingId { get; set; }

        /// <summary>
        /// The folding preset, resolved from FoldingId; null until then.
        /// </summary>
        [DataMember]
        public LantavoFoldingPreset Folding { get; set; }

        /// <summary>
        /// Where the output leaves the printer.
        /// </summary>
        [DataMember]
        public LantavoExitTrayLocation ExitTray { get; set; }
    }
}
