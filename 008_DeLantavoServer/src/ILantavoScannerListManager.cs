using System.Collections.Generic;
using LantavoScanCommonPortable;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Gives every scanner the server knows, whichever printer supports it.
    /// </summary>
    public interface ILantavoScannerListManager
    {
        /// <summary>
        /// All scanners the server knows.
        /// </summary>
        IEnumerable<LantavoScannerInfoNG> AvailableScanners { get; }
    }
}
