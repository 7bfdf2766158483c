namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What a printer is: its maker, model and name, and whether it prints colour.
    /// </summary>
    [DataContract]
    public class LantavoPrinterDescription
    {
        /// <summary>
        /// The maker of the printer.
        /// </summary>
        [DataMember]
        public string Vendor { get; set; }

        /// <summary>
        /// The model of the printer.
        /// </summary>
        [DataMember]
        public string Model { get; set; }

        /// <summary>
        /// The name the printer is shown by.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Whether the printer prints colour.
        /// </summary>
        [DataMember]
        public bool SupportsColor { get; set; }
    }
}
