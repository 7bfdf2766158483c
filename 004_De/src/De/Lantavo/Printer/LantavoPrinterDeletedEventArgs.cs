namespace De.Lantavo.Printer
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Tells a print service the id of the printer it no longer serves.
    /// </summary>
    [DataContract]
    public class LantavoPrinterDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments without a printer id.
        /// </summary>
        public LantavoPrinterDeletedEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for a printer.
        /// </summary>
        /// <param name="printerId">The id of the printer.</param>
        public LantavoPrinterDeletedEventArgs(long printerId)
        {
            PrinterId = printerId;
        }

        /// <summary>
        /// The id of the printer.
        /// </summary>
        [DataMember]
        public long PrinterId { get; set; }
    }
}
