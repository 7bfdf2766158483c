namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Names a print mode version of a media version for a colorant.
    /// </summary>
    [DataContract]
    public class LantavoMediaPrintModeIdentifier
    {
        /// <summary>
        /// The media group of the media.
        /// </summary>
        [DataMember]
        public long MediaGroupId { get; set; }

        /// <summary>
        /// The media.
        /// </summary>
        [DataMember]
        public long MediaId { get; set; }

        /// <summary>
        /// The version of the media.
        /// </summary>
        [DataMember]
        public long MediaVersionId { get; set; }

        /// <summary>
        /// The colorant the print mode is for.
        /// </summary>
        [DataMember]
        public LantavoColorantColor ColorantType { get; set; }

        /// <summary>
        /// The print mode.
        /// </summary>
        [DataMember]
        public long PrintModeId { get; set; }

        /// <summary>
        /// The version of the print mode.
        /// </summary>
        [DataMember]
        public long PrintModeVersionId { get; set; }
    }
}
