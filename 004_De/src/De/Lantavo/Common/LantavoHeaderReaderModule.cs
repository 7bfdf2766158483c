namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The module that reads an XML file of the program.
    /// </summary>
    [DataContract]
    public class LantavoHeaderReaderModule
    {
        /// <summary>Gets or sets the name of the module.</summary>
        [DataMember]
        public string Name { get; set; }
    }
}
