namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Tells which printer definitions were added to or updated in the available printers.
    /// </summary>
    public class LantavoAvailablePrinterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="newPrinterInfos">The printer definitions loaded anew.</param>
        public LantavoAvailablePrinterChangedEventArgs(IEnumerable<LantavoPrinterInfo> newPrinterInfos)
        {
            NewPrinterInfos = newPrinterInfos;
        }

        /// <summary>
        /// The printer definitions loaded anew.
        /// </summary>
        public IEnumerable<LantavoPrinterInfo> NewPrinterInfos { get; }
    }
}
