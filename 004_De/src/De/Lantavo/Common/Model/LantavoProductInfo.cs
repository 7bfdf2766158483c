namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the printer reports about itself.
    /// </summary>
    [DataContract]
    public class LantavoProductInfo
    {
        /// <summary>
        /// Gets or sets the printer's serial number (PSN).
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }
    }
}
