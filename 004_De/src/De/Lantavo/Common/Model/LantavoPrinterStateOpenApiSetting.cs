namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Settings the server hands to a printer reached through its Open API.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateOpenApiSetting
    {
        /// <summary>
        /// Whether the printer shreds the files of printed jobs securely.
        /// </summary>
        [DataMember]
        public bool SecureFileShredding { get; set; }

        /// <summary>
        /// The print density the printer applies to printed (RIP) jobs.
        /// </summary>
        [DataMember]
        public LantavoPrintDensity PrintDensityRip { get; set; }

        /// <summary>
        /// The print density the printer applies to copies.
        /// </summary>
        [DataMember]
        public LantavoPrintDensity PrintDensityCopy { get; set; }
    }
}
