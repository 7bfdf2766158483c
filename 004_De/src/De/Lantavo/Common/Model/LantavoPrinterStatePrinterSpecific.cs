namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The part of a printer's state that only some kinds of printer report.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStatePrinterSpecific
    {
        /// <summary>
        /// The state an OpenApi printer reports; null for other printers.
        /// </summary>
        [DataMember]
        public LantavoPrinterStatePrinterSpecificOpenApi PrinterStatePrinterSpecificOpenApi { get; set; }
    }
}
