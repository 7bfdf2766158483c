namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The medium and the print mode a print object is printed with.
    /// </summary>
    [DataContract]
    public class LantavoMediaPrintModeVersionPath
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaPrintModeVersionPath()
        {
            MediaInfoVersion = new LantavoMediaInfoVersion();
            PrintModeVersion = new LantavoPrintModeVersion();
        }

        /// <summary>
        /// The id of the medium.
        /// </summary>
        [DataMember]
        public long MediaId { get; set; }

        /// <summary>
        /// The description of the medium.
        /// </summary>
        [DataMember]
        public LantavoMediaInfoVersion MediaInfoVersion { get; set; }

        /// <summary>
        /// The print mode.
        /// </summary>
        [DataMember]
        public LantavoPrintModeVersion PrintModeVersion { get; set; }
    }
}
