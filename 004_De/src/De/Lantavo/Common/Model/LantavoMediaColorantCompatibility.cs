namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// The print modes a media version has for the colorants they print with.
    /// </summary>
    [DataContract]
    public class LantavoMediaColorantCompatibility
    {
        /// <summary>
        /// Creates the object without print modes.
        /// </summary>
        public LantavoMediaColorantCompatibility()
        {
            PrintModes = new List<LantavoPrintMode>();
        }

        /// <summary>
        /// The colorants the print modes print with.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public LantavoColorantColor ColorantTypes { get; set; }

        /// <summary>
        /// The print modes.
        /// </summary>
        [DataMember]
        [XmlElement]
        public List<LantavoPrintMode> PrintModes { get; set; }
    }
}
