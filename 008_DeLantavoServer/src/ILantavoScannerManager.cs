using System.Collections.Generic;
using LantavoScanCommonPortable;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Offers the clients the scanners the host printer supports.
    /// </summary>
    public interface ILantavoScannerManager
    {
        /// <summary>
        /// The scanners the host printer supports.
        /// </summary>
        IEnumerable<LantavoScannerInfoNG> AvailableScanners { get; }

        /// <summary>
        /// Prepares the manager; call it once when the server starts.
        /// </summary>
        void Initialize();
    }
}
