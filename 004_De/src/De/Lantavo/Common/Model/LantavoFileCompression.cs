namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The compression of one kind of page (black and white, grey or colour) in an output file.
    /// </summary>
    [DataContract]
    public class LantavoFileCompression
    {
        /// <summary>
        /// The compression method.
        /// </summary>
        [DataMember]
        public LantavoFileCompressionMethod Method { get; set; }

        /// <summary>
        /// The quality of a lossy method (0 to 100).
        /// </summary>
        [DataMember]
        public int Value { get; set; }

        /// <summary>
        /// Whether the user confirms the compression when submitting.
        /// </summary>
        [DataMember]
        public bool ConfirmOnSubmission { get; set; }
    }
}
