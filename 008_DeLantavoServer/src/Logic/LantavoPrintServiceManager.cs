/*
 * Passes printer assignment, removal, updates and host-printer commands from the server to
 * print-service clients, using the callback channel the session manager holds for each print
 * service id. Each public method looks up the channel by the printer's PrintServiceId and calls
 * one callback method on it. When no channel is found it logs a warning instead of throwing.
 * Assignment and removal also set the printer's IsAvailable flag. Removal and update then mark
 * Printers as changed for all clients through the session manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using De.Lantavo.Common;
using De.Lantavo.Printer;

namespace De.Lantavo.Server.Logic
{
    public class LantavoPrintServiceManager : ILantavoPrintServiceManager
    {
        private readonly ILantavoSessionManager _sessionManager;

        [Inject]
        public LantavoPrintServiceManager(ILantavoSessionManager sessionManager)
        {
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
        }

        /// <summary>
        /// Unlike the action and update methods, this does not test for Guid.Empty; an empty id is
        /// passed to the session manager, and a null channel simply leaves the printer unavailable.
        /// </summary>
        public void AssignPrintServiceToPrinter(LantavoInstalledPrinter printer)
        {
            if (printer == null) throw new ArgumentNullException("printer");

            ILantavoServiceCallback cb = _sessionManager.GetCallbackChannel(printer.PrintServiceId);
            if (null != cb)
            {
                // The callback gets the result of DeepClone() rather than the server's own printer
                // instance.
                cb.OnServiceAddPrinter(new LantavoPrinterChangedEventArgs(printer.DeepClone()));
                // Availability follows reachability: the flag is true only after the callback was
                // invoked, and false whenever no channel was found.
                printer.IsAvailable = true;
                LantavoTracer.TraceInfo("The print service with id \"{0}\" successfully got the printer with id \"{1}\" assigned.",
                    printer.PrintServiceId, printer.Id);
            }
            else
            {
                printer.IsAvailable = false;
                LantavoTracer.TraceWarning(
                    "The print service with id \"{0}\" cannot be found or has no callback channel. Assignment of printer with id \"{1}\" failed.", printer.PrintServiceId, printer.Id);
            }
        }

        /// <summary>
        /// A printer with an empty PrintServiceId is skipped without any log entry;
        /// additionalParameter is forwarded as given and not interpreted here.
        /// </summary>
        public void ExecuteHostPrinterAction(LantavoInstalledPrinter printer, LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter)
        {
            if (printer == null) throw new ArgumentNullException("printer");

            if (printer.PrintServiceId != Guid.Empty)
            {
                ILantavoServiceCallback serviceCallback = _sessionManager.GetCallbackChannel(printer.PrintServiceId);
                if (serviceCallback != null)
                {
                    serviceCallback.OnServiceExecuteHostPrinterFunction(new LantavoHostPrinterFunctionEventArgs(printer.Id, openApiExecuteFunction, additionalParameter));
                    LantavoTracer.TraceInfo("LantavoPrintServiceManager.ExecuteHostPrinterAction: OnServiceExecuteHostPrinterFunction()");
                }
                else
                {
                    LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot be found or has no callback channel. Executing the host printer action {1} failed.",
                        printer.PrintServiceId, openApiExecuteFunction);
                }
            }
        }

        public void ExecuteHostPrinterResetCounter(LantavoInstalledPrinter printer, Common.Model.LantavoOpenApiCounters counters)
        {
            if (printer == null) throw new ArgumentNullException("printer");
            // Both arguments are checked before the Guid.Empty test, so a null counters throws
            // even for a printer with no print service.
            if (counters == null) throw new ArgumentNullException("counters");

            if (printer.PrintServiceId != Guid.Empty)
            {
                ILantavoServiceCallback serviceCallback = _sessionManager.GetCallbackChannel(printer.PrintServiceId);
                if (serviceCallback != null)
                {
                    serviceCallback.OnServiceExecuteHostPrinterResetCounter(new LantavoHostPrinterResetCounterEventArgs(printer.Id, counters));
                    LantavoTracer.TraceInfo("LantavoPrintServiceManager.ExecuteHostPrinterAction: OnServiceExecuteHostPrinterResetCounter()");
                }
                else
                {
                    // Only TotalCounter is written to the warning, not the other counter values.
                    LantavoTracer.TraceWarning("The print service with id \"{0}\" cannot be found or has no callback channel. Reseting the host printer counter to {1} failed.",
                        printer.PrintServiceId, counters.TotalCounter);
                }
            }
        }

        /// <summary>
        /// ToList runs the query once, at call time; each info holds only the client id of a client
        /// of type PrintServiceInServerProcess.
        /// </summary>
        public IEnumerable<LantavoPrintServiceInfo> GetActivePrintServiceInfos()
        {
            return _sessionManager.GetClientsHavingType(LantavoClientTypes.PrintServiceInServerProcess).Select(x =>
                new LantavoPrintServiceInfo(
                    x.ClientId)).ToList();
        }

        /// <summary>
        /// On success the delete event is sent, the printer is marked unavailable, and all clients
        /// are told that printers changed; on failure nothing changes but a warning is logged.
        /// </summary>
        public void RemovePrintServiceFromPrinter(LantavoInstalledPrinter printer)
        {
            if (printer == null) throw new ArgumentNullException("printer");

            ILantavoServiceCallback cb = _sessionManager.GetCallbackChannel(printer.PrintServiceId);
            if (cb != null)
            {
                UnregisterPrintServiceFromPrinter(cb, printer);
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printers);
            }
            else
            {
                LantavoTracer.TraceWarning(
                    "The print service with id \"{0}\" cannot be found or has no callback channel. Removing assignment to printer with id \"{1}\" failed.", printer.PrintServiceId, printer.Id);
            }
        }

        /// <summary>
        /// An empty PrintServiceId is skipped silently; only a missing channel for a set id is
        /// logged.
        /// </summary>
        public void UpdatePrinterAtPrintService(LantavoInstalledPrinter printer)
        {
            if (printer == null) throw new ArgumentNullException("printer");

            if (printer.PrintServiceId != Guid.Empty)
            {
                var cb = this._sessionManager.GetCallbackChannel(printer.PrintServiceId);
                if (cb != null)
                {
                    InformPrintServiceOnUpdates(cb, printer);
                    _sessionManager.AddChangeInfoToAllClients(LantavoChanges.Printers);
                }
                else
                {
                    LantavoTracer.TraceWarning(
                        "The print service with id \"{0}\" cannot be found or has no callback channel. Sending notification on printer with id \"{1}\" failed.", printer.PrintServiceId, printer.Id);
                }
            }
        }

        /// <summary>
        /// The delete event carries only the printer id, while add and update events carry a clone
        /// of the full printer.
        /// </summary>
        private static void UnregisterPrintServiceFromPrinter(ILantavoServiceCallback clientCallbackChannel,
            LantavoInstalledPrinter printer)
        {
            clientCallbackChannel.OnServiceDeletePrinter(new LantavoPrinterDeletedEventArgs(printer.Id));
            printer.IsAvailable = false;
        }

        private static void InformPrintServiceOnUpdates(ILantavoServiceCallback clientCallbackChannel,
            LantavoInstalledPrinter printer)
        {
            clientCallbackChannel.OnServiceUpdatePrinter(new LantavoPrinterChangedEventArgs(printer.DeepClone()));
        }
    }
}
