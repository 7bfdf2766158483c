/*
 * Tests the print service manager on a real session manager with two fake sessions, a print
 * service inside the server process and a monitor user, both logged on in the constructor so each
 * test starts with them. The first test takes one printer through assignment, update, a host
 * function, a counter reset and removal. After each step it reads the callback the print service
 * got, in order, and the change notice the monitor client got. It then logs the service off and
 * shows the printer can no longer be served. The second test shows that a printer without a print
 * service gets no callback, and that null arguments are refused.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server.Logic;
    using Xunit;

    public sealed class PrintServiceManagerTests : IDisposable
    {
        /// <summary>
        /// Bounds every blocking take, so a callback that never comes fails the test after ten
        /// seconds instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoPrintServiceManager _printServiceManager;
        private readonly FakeSession _printService = new FakeSession(Guid.NewGuid(), LantavoClientTypes.PrintServiceInServerProcess);
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);

        /// <summary>
        /// The manager is built on the initialized session manager before the two logons, and the
        /// first test's opening assertion shows the print service that logs on afterwards is
        /// already listed.
        /// </summary>
        public PrintServiceManagerTests()
        {
            _sessionManager.Initialize();
            _printServiceManager = new LantavoPrintServiceManager(_sessionManager);
            _sessionManager.LogOn(_printService);
            _sessionManager.LogOn(_client);
        }

        public void Dispose()
        {
            _sessionManager.Dispose();
        }

        [Fact]
        public void APrintServiceLoggedOnServesItsPrinterUntilItLogsOff()
        {
            // PrintServiceId names the logged-on print service; the second test shows a printer
            // without it reaches no service.
            var printer = new LantavoInstalledPrinter { Id = 7, PrintServiceId = _printService.ClientId, DisplayName = "Plotter" };
            var counters = new LantavoOpenApiCounters { TotalCounter = 1234 };

            // Only the in-process print service is listed; the monitor user logged on beside it is
            // not.
            Assert.Equal(new[] { _printService.ClientId }, _printServiceManager.GetActivePrintServiceInfos().Select(x => x.ClientId));

            // Assigning marks the printer available and sends OnServiceAddPrinter to its service.
            _printServiceManager.AssignPrintServiceToPrinter(printer);
            Assert.True(printer.IsAvailable);
            var added = (LantavoPrinterChangedEventArgs)Callback(nameof(ILantavoServiceCallback.OnServiceAddPrinter));
            // The service receives a different instance than the caller's printer, but with the
            // same display name.
            Assert.NotSame(printer, added.Printer);
            Assert.Equal("Plotter", added.Printer.DisplayName);

            // An update sends OnServiceUpdatePrinter carrying id 7 and also tells the monitor
            // client that the printers changed.
            _printServiceManager.UpdatePrinterAtPrintService(printer);
            Assert.Equal(7, ((LantavoPrinterChangedEventArgs)Callback(nameof(ILantavoServiceCallback.OnServiceUpdatePrinter))).Printer.Id);
            AssertPrintersChanged();

            // The printer id (7, as long), the function and the extra parameter 3 all reach the
            // service unchanged.
            _printServiceManager.ExecuteHostPrinterAction(printer, LantavoOpenApiExecuteFunction.CutExitPaper, 3);
            var function = (LantavoHostPrinterFunctionEventArgs)Callback(nameof(ILantavoServiceCallback.OnServiceExecuteHostPrinterFunction));
            Assert.Equal((7L, LantavoOpenApiExecuteFunction.CutExitPaper, 3), (function.PrinterId, function.Function, function.AdditionalParameter));

            // The counters are forwarded with the printer id, so the total of 1234 arrives as
            // given.
            _printServiceManager.ExecuteHostPrinterResetCounter(printer, counters);
            var reset = (LantavoHostPrinterResetCounterEventArgs)Callback(nameof(ILantavoServiceCallback.OnServiceExecuteHostPrinterResetCounter));
            Assert.Equal((7L, 1234L), (reset.PrinterId, reset.Counters.TotalCounter));

            // Removal sends only the printer id, makes the printer unavailable and informs the
            // client once more.
            _printServiceManager.RemovePrintServiceFromPrinter(printer);
            Assert.Equal(7, ((LantavoPrinterDeletedEventArgs)Callback(nameof(ILantavoServiceCallback.OnServiceDeletePrinter))).PrinterId);
            Assert.False(printer.IsAvailable);
            AssertPrintersChanged();

            // The handler is attached before LogOff and the test waits on it, so the checks below
            // run only after ClientLogOff was raised.
            var loggedOff = new BlockingCollection<Guid>();
            _sessionManager.ClientLogOff += (sender, e) => loggedOff.Add(e.ClientId);
            _sessionManager.LogOff(_printService.ClientId);
            Assert.True(loggedOff.TryTake(out _, Wait));
            Assert.Empty(_printServiceManager.GetActivePrintServiceInfos());
            // The printer is made available by hand so the next assignment, with no print service
            // active, visibly sets it back to false.
            printer.IsAvailable = true;
            _printServiceManager.AssignPrintServiceToPrinter(printer);
            Assert.False(printer.IsAvailable);
        }

        [Fact]
        public void APrinterWithoutPrintServiceGetsNothingAndOnlyPrintServicesInTheServerAreListed()
        {
            // No PrintServiceId and IsAvailable true: each of the four calls below must leave the
            // printer as it is.
            var printer = new LantavoInstalledPrinter { Id = 8, IsAvailable = true };
            // A session of the plain PrintService type logs on; the Single check below shows it is
            // not listed.
            _sessionManager.LogOn(new FakeSession(Guid.NewGuid(), LantavoClientTypes.PrintService));

            _printServiceManager.UpdatePrinterAtPrintService(printer);
            _printServiceManager.ExecuteHostPrinterAction(printer, LantavoOpenApiExecuteFunction.ResetPrinter, 0);
            _printServiceManager.ExecuteHostPrinterResetCounter(printer, new LantavoOpenApiCounters());
            _printServiceManager.RemovePrintServiceFromPrinter(printer);

            Assert.True(printer.IsAvailable);
            // None of the four calls reached the in-process print service.
            Assert.Equal(0, _printService.Callbacks.Count);
            Assert.Single(_printServiceManager.GetActivePrintServiceInfos());
            Assert.Throws<ArgumentNullException>(() => _printServiceManager.AssignPrintServiceToPrinter(null));
            Assert.Throws<ArgumentNullException>(() => _printServiceManager.ExecuteHostPrinterResetCounter(printer, null));
        }

        /// <summary>
        /// Takes the next callback the print service recorded, waiting up to Wait, checks its name
        /// and returns its single argument; each call consumes one callback, so the calls must
        /// follow the order the manager sends them in.
        /// </summary>
        private object Callback(string name)
        {
            Assert.True(_printService.Callbacks.TryTake(out var callback, Wait), name + " was not called");
            Assert.Equal(name, callback.name);
            return callback.args.Single();
        }

        /// <summary>
        /// Takes the next change notice of the monitor client and expects exactly Printers, so any
        /// other or combined flag fails.
        /// </summary>
        private void AssertPrintersChanged()
        {
            Assert.True(_client.InformedChanges.TryTake(out var changes, Wait));
            Assert.Equal(LantavoChanges.Printers, changes);
        }
    }
}
