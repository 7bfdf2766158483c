namespace De.Lantavo.Printer
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Asks a print service whether it takes a print set for a printer now.
    /// </summary>
    [DataContract]
    public class LantavoPrintSetTestEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments without a printer id.
        /// </summary>
        public LantavoPrintSetTestEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for a printer.
        /// </summary>
        /// <param name="printerId">The id of the printer.</param>
        public LantavoPrintSetTestEventArgs(long printerId)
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
