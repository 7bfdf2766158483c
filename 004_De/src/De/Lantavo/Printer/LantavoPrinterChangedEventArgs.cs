namespace De.Lantavo.Printer
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Hands a print service the printer it is to add or update.
    /// </summary>
    [DataContract]
    public class LantavoPrinterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments without a printer.
        /// </summary>
        public LantavoPrinterChangedEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for a printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        public LantavoPrinterChangedEventArgs(LantavoInstalledPrinter printer)
        {
            Printer = printer;
        }

        /// <summary>
        /// The printer.
        /// </summary>
        [DataMember]
        public LantavoInstalledPrinter Printer { get; set; }
    }
}
