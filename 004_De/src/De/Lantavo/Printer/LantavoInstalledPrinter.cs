namespace De.Lantavo.Printer
{
    using System;
    using System.Collections.Generic;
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
            PossibleMonochromePlaneColorants = new List<LantavoColorantColor>();
        }

        /// <summary>
        /// The id of the printer at the server.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The client id of the print service that drives the printer; empty for none.
        /// </summary>
        [DataMember]
        public Guid PrintServiceId { get; set; }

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

        /// <summary>
        /// Whether the printer shows metric units.
        /// </summary>
        [DataMember]
        public bool IsMetric { get; set; }

        /// <summary>
        /// The media colour jobs are printed on when they ask for no media.
        /// </summary>
        [DataMember]
        public long DefaultColorMediaId { get; set; }

        /// <summary>
        /// The media monochrome jobs are printed on when they ask for no media.
        /// </summary>
        [DataMember]
        public long DefaultMonoMediaId { get; set; }

        /// <summary>
        /// The colorants a monochrome job can be printed with.
        /// </summary>
        [DataMember]
        public List<LantavoColorantColor> PossibleMonochromePlaneColorants { get; set; }
    }
}
