using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages the printers and other targets of the server.
    /// </summary>
    public interface ILantavoTargetManager : ILantavoTargetProvider
    {
        /// <summary>
        /// Gets the printer the server runs on.
        /// </summary>
        LantavoInstalledPrinter HostPrinter { get; }

        /// <summary>
        /// Gets the folder of the printer definitions that can be installed.
        /// </summary>
        string StaticPrinterDirectory { get; }

        /// <summary>
        /// Gets a copy of the printer definitions that can be installed.
        /// </summary>
        IEnumerable<LantavoPrinterInfo> AvailablePrinterInfos { get; }

        /// <summary>
        /// Gets whether <see cref="Initialize"/> has run.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets or sets the media manager that gives the media of the printers.
        /// </summary>
        ILantavoMediaManager MediaManager { get; set; }

        /// <summary>
        /// Reads the printer definitions, the installed printers and the host printer's counter.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Occurs when a target has changed.
        /// </summary>
        event EventHandler<LantavoTargetChangedEventArgs> TargetChanged;

        /// <summary>
        /// Occurs when printer definitions were added or updated.
        /// </summary>
        event EventHandler<LantavoAvailablePrinterChangedEventArgs> AvailablePrinterChanged;

        /// <summary>
        /// Occurs when the printer must be woken up before an action.
        /// </summary>
        event EventHandler<EventArgs> WakeUpPrinterNeeded;

        /// <summary>
        /// Renames the host printer's description and saves the printer.
        /// </summary>
        void UpdatePrinterDescriptionDisplayName(string newName);

        /// <summary>
        /// Gives the print service assigned to a printer; null when there is none.
        /// </summary>
        Guid? GetPrintServiceForPrinter(long printerId);

        /// <summary>
        /// Gives the print service assigned to a printer if it answers; null otherwise.
        /// </summary>
        Guid? GetAvailablePrintServiceForPrinter(long printerId);

        /// <summary>
        /// Merges a printer state report into the printer; a null client type marks an internal change, which is
        /// handed on to the print service.
        /// </summary>
        void UpdatePrinterStateInfo(LantavoPrinterStateInfo printerStateInfo, long printerId, LantavoClientTypes? clientType = null);

        /// <summary>
        /// Replaces the set-up of an installed printer, keeping its reported state, and saves it.
        /// </summary>
        void UpdateTarget(ILantavoTarget target);

        /// <summary>
        /// Gives the target of an id; null when there is none.
        /// </summary>
        ILantavoTarget GetTarget(long targetId);

        /// <summary>
        /// Installs or updates the printer definitions of a folder; returns whether it succeeded.
        /// </summary>
        bool AddOrUpdateAvailablePrinter(string sourceFolder, XmlSerializer serializer);

        /// <summary>
        /// Has the print service run a function on the host printer.
        /// </summary>
        void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter = 0);

        /// <summary>
        /// Brings the server's counter of the host printer back in line with the printer's counter.
        /// </summary>
        void ResetHostPrinterCounter(LantavoHostPrinterCounterReset resetMethod);

        /// <summary>
        /// Installs the host printer for a detected model when there is none yet.
        /// </summary>
        void InitializeHostPrinter(string identifiedPrinter, LantavoSessionInfo info);
    }
}
