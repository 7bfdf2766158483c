using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using LantavoScanCommonPortable;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Gives the scanners of the application setting <c>ScannerIds</c> (their ids, separated by semicolons);
    /// none where the setting is missing.
    /// </summary>
    public class LantavoScannerListManager : ILantavoScannerListManager
    {
        /// <inheritdoc />
        public IEnumerable<LantavoScannerInfoNG> AvailableScanners =>
            (ConfigurationManager.AppSettings["ScannerIds"] ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => new LantavoScannerInfoNG { Identifier = int.Parse(x, CultureInfo.InvariantCulture) })
                .ToList();
    }
}
