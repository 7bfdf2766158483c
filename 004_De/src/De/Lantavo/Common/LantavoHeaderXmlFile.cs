namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The name and version of an XML file of the program.
    /// </summary>
    [DataContract]
    public class LantavoHeaderXmlFile
    {
        /// <summary>Gets or sets the name of the file.</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>Gets or sets the version of the file (for example 3 or 1.2.0).</summary>
        [DataMember]
        public string Version { get; set; }
    }
}
