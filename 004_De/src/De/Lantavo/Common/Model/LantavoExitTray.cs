namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An exit tray of a printer.
    /// </summary>
    [DataContract]
    public class LantavoExitTray
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoExitTray()
        {
        }

        /// <summary>
        /// The printer's index of the tray.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        /// <summary>
        /// Where the tray puts the prints.
        /// </summary>
        [DataMember]
        public LantavoExitTrayLocation Location { get; set; }

        /// <summary>
        /// The face the prints lie on in the tray.
        /// </summary>
        [DataMember]
        public LantavoPaperOrder PaperOrder { get; set; }
    }
}
