namespace De.Lantavo.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The header of the XML files of the program: which file it is, its version, and the module
    /// that reads it.
    /// </summary>
    [DataContract]
    public class LantavoHeader
    {
        /// <summary>Gets or sets the name and version of the file.</summary>
        [DataMember]
        public LantavoHeaderXmlFile XmlFile { get; set; } = new LantavoHeaderXmlFile();

        /// <summary>Gets or sets the module that reads the file; null for none.</summary>
        [DataMember]
        public LantavoHeaderReaderModule ReaderModule { get; set; }

        /// <summary>
        /// When the file was made or last changed.
        /// </summary>
        [DataMember]
        public DateTime CreationDate { get; set; }
    }
}
