namespace De.Lantavo.Common.FileSystem
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How the size of a file that a client sends is to be detected.
    /// </summary>
    [DataContract]
    public class LantavoFileDetectionOption
    {
        /// <summary>
        /// Whether the colour of the pages is detected.
        /// </summary>
        [DataMember]
        public bool DetectColor { get; set; }

        /// <summary>
        /// The template the job pages of the file are made from; null for none.
        /// </summary>
        [DataMember]
        public Guid? TemplateId { get; set; }
    }
}
