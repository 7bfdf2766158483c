/*
 * Tests the scanner manager, which offers those scanners of a fixed list (ids 1, 2, 3) whose ids
 * the host printer's Open API state supports. A TargetProvider stub sets the host printer; its
 * Change method also raises HostPrinterChanged. Each change in the offered list sends an
 * AvailableScanner notice to the logged-on touch client, and the tests take these notices in
 * order.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using LantavoScanCommonPortable;
    using Xunit;

    [Collection(ServerData.Collection)]
    public sealed class ScannerManagerTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly TargetProvider _targets = new TargetProvider();
        private readonly LantavoScannerManager _scannerManager;
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.TouchClient);

        public ScannerManagerTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The full scanner list the manager filters from.
            var scanners = new ScannerList { AvailableScanners = new[] { 1, 2, 3 }.Select(x => new LantavoScannerInfoNG { Identifier = x }).ToList() };
            _scannerManager = new LantavoScannerManager(_settingManager, _sessionManager, _targets, scanners);
            _sessionManager.LogOn(_client);
        }

        public void Dispose()
        {
            _scannerManager.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void TheScannersOfferedAreTheOnesTheHostPrinterSupportsAndFollowItsChange()
        {
            // Set before Initialize, which raises no event; id 4 is not in the list, so 2 and 3
            // remain.
            _targets.HostPrinter = Printer(2, 3, 4);
            _scannerManager.Initialize();

            Assert.Equal(new[] { 2, 3 }, _scannerManager.AvailableScanners.Select(x => x.Identifier));
            AssertInformed();

            // The new host printer is taken up through HostPrinterChanged, and the list shrinks to
            // its single scanner.
            _targets.Change(Printer(1));

            Assert.Equal(new[] { 1 }, _scannerManager.AvailableScanners.Select(x => x.Identifier));
            AssertInformed();
        }

        [Fact]
        public void NoPrinterOrOneWithoutOpenApiStateOffersNoScannerAndTheSamePrinterChangesNothing()
        {
            _targets.HostPrinter = Printer(1);
            _scannerManager.Initialize();
            AssertInformed();

            // The same printer again changes nothing, so no notice arrives within 1.5 seconds.
            _targets.Change(_targets.HostPrinter);
            Assert.False(_client.InformedChanges.TryTake(out _, TimeSpan.FromSeconds(1.5)));

            // No host printer means no scanners, and the emptied list is announced.
            _targets.Change(null);
            Assert.Empty(_scannerManager.AvailableScanners);
            AssertInformed();

            var printer = Printer(1);
            _targets.Change(printer);
            printer = Printer(1);
            // A printer whose Open API state is null also offers no scanner.
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = null;
            _targets.Change(printer);
            Assert.Empty(_scannerManager.AvailableScanners);
            // A second Initialize throws.
            Assert.Throws<InvalidOperationException>(() => _scannerManager.Initialize());
        }

        /// <summary>
        /// Builds a printer whose Open API state supports exactly the given scanner ids.
        /// </summary>
        private static LantavoInstalledPrinter Printer(params int[] scannerIds)
        {
            var printer = new LantavoInstalledPrinter();
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi { SupportedScannerIds = scannerIds.ToList() };
            return printer;
        }

        private void AssertInformed()
        {
            Assert.True(_client.InformedChanges.TryTake(out var changes, Wait));
            Assert.Equal(LantavoChanges.AvailableScanner, changes);
        }

        private sealed class ScannerList : ILantavoScannerListManager
        {
            public IEnumerable<LantavoScannerInfoNG> AvailableScanners { get; set; }
        }

        /// <summary>
        /// Setting HostPrinter alone raises nothing; only Change does, which lets a test set the
        /// starting printer quietly.
        /// </summary>
        private sealed class TargetProvider : ILantavoTargetProvider
        {
            public LantavoInstalledPrinter HostPrinter { get; set; }

            public event EventHandler<EventArgs> HostPrinterChanged;

            public void Change(LantavoInstalledPrinter printer)
            {
                HostPrinter = printer;
                HostPrinterChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
