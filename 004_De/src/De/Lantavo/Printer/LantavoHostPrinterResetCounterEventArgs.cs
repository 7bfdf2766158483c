namespace De.Lantavo.Printer
{
    using System;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Tells a print service to set the counters of the host printer.
    /// </summary>
    [DataContract]
    public class LantavoHostPrinterResetCounterEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments without counters.
        /// </summary>
        public LantavoHostPrinterResetCounterEventArgs()
        {
        }

        /// <summary>
        /// Creates the arguments for the counters of a printer.
        /// </summary>
        /// <param name="printerId">The id of the printer.</param>
        /// <param name="counters">The counters the printer is set to.</param>
        public LantavoHostPrinterResetCounterEventArgs(long printerId, LantavoOpenApiCounters counters)
        {
            PrinterId = printerId;
            Counters = counters;
        }

        /// <summary>
        /// The id of the printer.
        /// </summary>
        [DataMember]
        public long PrinterId { get; set; }

        /// <summary>
        /// The counters the printer is set to.
        /// </summary>
        [DataMember]
        public LantavoOpenApiCounters Counters { get; set; }
    }
}
