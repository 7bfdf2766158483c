/*
 * Keeps a copy of the scanner list from the scanner list manager, reduced to the scanners whose
 * identifiers the current host printer reports as supported. Initialize subscribes to host printer
 * changes and runs the first filtering. Each later change rebuilds the list and notifies all
 * clients through the session manager. Readers and the rebuild share the list under a
 * reader/writer lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ninject;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.Components;
using De.Lantavo.Printer;
using System.Linq;
using LantavoScanCommonPortable;

namespace De.Lantavo.Server.Logic
{
    public sealed class LantavoScannerManager : IDisposable, ILantavoScannerManager
    {
        #region Public Properties
        /// <summary>
        /// Gives a value indicating whether the <see cref="LantavoScannerManager"/> is initialized.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// An enumerable of all available scanners.
        /// </summary>
        public IEnumerable<LantavoScannerInfoNG> AvailableScanners 
        {
            get
            { 
                _availableScannersReaderWriterLock.EnterReadLock();
                try
                {
                    // ToList hands out a copy, so callers can enumerate it after the read lock is
                    // released, even while a rebuild clears and refills the list.
                    return _filteredScannerInfos.ToList();
                }
                finally
                {
                    _availableScannersReaderWriterLock.ExitReadLock();
                }
            }
        }

        #endregion public Properties

        #region private Fields
        private readonly LantavoServerSetting _serverSetting;
        private readonly ILantavoSessionManager _sessionManager;
        private readonly ILantavoTargetProvider _targetProvider;
        private readonly ILantavoScannerListManager _scannerListManager;
        /// <summary>
        /// Written only under the write lock.
        /// </summary>
        private readonly List<LantavoScannerInfoNG> _filteredScannerInfos = new List<LantavoScannerInfoNG>();
        private readonly ReaderWriterLockSlim _availableScannersReaderWriterLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Starts as null, so a null host printer at startup counts as unchanged.
        /// </summary>
        private LantavoInstalledPrinter _lastHostPrinter;
        private bool _disposed;
        #endregion private fields
        #region ctor
        [Inject]
        public LantavoScannerManager(ILantavoSettingManager settingManager, ILantavoSessionManager sessionManager, ILantavoTargetProvider targetProvider, ILantavoScannerListManager scannerListManager)
        {

            // The setting manager is only read here, so it is checked directly instead of with the
            // null-coalescing throws used for the stored dependencies.
            if (settingManager == null) throw new ArgumentNullException(nameof(settingManager));

            _serverSetting = settingManager.ServerSetting;
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            _targetProvider = targetProvider ?? throw new ArgumentNullException(nameof(targetProvider));
            _scannerListManager = scannerListManager ?? throw new ArgumentNullException(nameof(scannerListManager));
        }
        #endregion ctors
        #region public Methods
        /// <summary>
        /// Initializes the <see cref="LantavoScannerManager"/>.
        /// </summary>
        public void Initialize()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // A second call would subscribe the handler twice, so it throws instead.
            if (Initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName));

            _targetProvider.HostPrinterChanged += TargetProvider_HostPrinterChanged;

            // If HostPrinter is null here, it equals the initial null of _lastHostPrinter, so
            // nothing is filtered or announced and the list stays empty.
            FilterAvailableScanner(_targetProvider.HostPrinter);

            Initialized = true;
        }

        #endregion public methods
        #region private Methods
        private void FilterAvailableScanner(LantavoInstalledPrinter hostPrinter)
        {
            // When the printer compares equal to the last one, the list is not rebuilt and clients
            // are not notified.
            if (hostPrinter != _lastHostPrinter)
            {

                List<int> supportedScannerIds = new List<int>();

                // Without OpenApi printer state the id list stays empty, so every scanner is
                // filtered out. With supported ids {3, 7} and scanners 3, 5 and 7, only scanners 3
                // and 7 remain.
                if (hostPrinter?.PrinterStateInfo.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi != null)
                {
                    supportedScannerIds.AddRange(hostPrinter.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.SupportedScannerIds);
                }

                _availableScannersReaderWriterLock.EnterWriteLock();
                try
                {
                    // Clearing and refilling under one write lock keeps readers from seeing a
                    // half-built list.
                    _filteredScannerInfos.Clear();
                    _filteredScannerInfos.AddRange(_scannerListManager.AvailableScanners.Where(x => supportedScannerIds.Contains(x.Identifier)));
                }
                finally
                {
                    _availableScannersReaderWriterLock.ExitWriteLock();
                }

                // Set only after the rebuild succeeds, so if the refill throws, the next call for
                // the same printer tries again.
                _lastHostPrinter = hostPrinter;

                LantavoTracer.TraceInfo("Filtered scanner list from {0} to {1} items for printer {2}", _scannerListManager.AvailableScanners.Count(), _filteredScannerInfos.Count, hostPrinter?.DisplayName);

                // Clients are told only after the new list is in place.
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.AvailableScanner);
            }
        }
        #endregion Private Methods
        #region Event Handlers
        private void TargetProvider_HostPrinterChanged(object sender, EventArgs e)
        {
            try
            {
                FilterAvailableScanner(_targetProvider.HostPrinter);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so it does not reach whoever raised
                // the event.
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion event handlers

        #region dispose
        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    _availableScannersReaderWriterLock?.Dispose();
                }

                // From here on, Initialize throws ObjectDisposedException.
                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes the <see cref="LantavoScannerManager"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion dispose

    }
}
