using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Provides the methods to create, update and delete a printer on a Windows Operating System.
    /// </summary>
    public interface ILantavoPrintServiceManager
    {
        /// <summary>
        /// Host printer services that are active now.
        /// </summary>
        IEnumerable<LantavoPrintServiceInfo> GetActivePrintServiceInfos();

        /// <summary>
        /// Removes the specified printer from the Windows Operating System.
        /// </summary>
        /// <param name="printer">The printer.</param>
        void RemovePrintServiceFromPrinter(LantavoInstalledPrinter printer);

        /// <summary>
        /// Updates all printers exepted the printer that was selected for scanning.
        /// </summary>
        /// <param name="printer">The printer.</param>
        void UpdatePrinterAtPrintService(LantavoInstalledPrinter printer);

        /// <summary>
        /// Assign a new printer the discovered printers list.
        /// </summary>
        /// <param name="printer">The printer.</param>
        void AssignPrintServiceToPrinter(LantavoInstalledPrinter printer);

        /// <summary>
        /// Executes a host printer action.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <param name="openApiExecuteFunction">The open API execute function.</param>
        /// <param name="additionalParameter">The additional parameter.</param>
        void ExecuteHostPrinterAction(LantavoInstalledPrinter printer, LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter);

        /// <summary>
        /// Resets the counter on the host printer.
        /// </summary>
        /// <param name="printer">The printer.</param>
        /// <param name="counters">The counters.</param>
        void ExecuteHostPrinterResetCounter(LantavoInstalledPrinter printer, LantavoOpenApiCounters counters);
    }
}
