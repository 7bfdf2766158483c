namespace De.Lantavo.Printer
{
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// A printer installed at the server: the printer as the graphics engine knows it, with its name and its state at the server.
    /// </summary>
    [DataContract]
    public class LantavoInstalledPrinter : LantavoPrinterInfo
    {
        /// <summary>
        /// Creates a printer that is not yet available.
        /// </summary>
        public LantavoInstalledPrinter()
        {
        }

        /// <summary>
        /// The name shown for the printer.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Whether the printer can be reached and takes jobs.
        /// </summary>
        [DataMember]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Whether printing is paused.
        /// </summary>
        [DataMember]
        public bool IsPaused { get; set; }

        /// <summary>
        /// Whether the printer is being configured.
        /// </summary>
        [DataMember]
        public bool IsInConfiguration { get; set; }
    }
}
