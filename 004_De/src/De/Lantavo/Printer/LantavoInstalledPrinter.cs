namespace De.Lantavo.Printer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// A printer installed at the server: the printer as the graphics engine knows it, with its name and its state at the server.
    /// </summary>
    [DataContract]
    public class LantavoInstalledPrinter : LantavoPrinterInfo, ILantavoTarget
    {
        /// <summary>
        /// Creates a printer that is not yet available.
        /// </summary>
        public LantavoInstalledPrinter()
        {
            PossibleMonochromePlaneColorants = new List<LantavoColorantColor>();
        }

        /// <summary>
        /// The id of the printer at the server.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The client id of the print service that drives the printer; empty for none.
        /// </summary>
        [DataMember]
        public Guid PrintServiceId { get; set; }

        /// <summary>
        /// The name shown for the printer.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Whether the printer can be reached and takes jobs.
        /// </summary>
        [DataMember]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Whether printing is paused.
        /// </summary>
        [DataMember]
        public bool IsPaused { get; set; }

        /// <summary>
        /// Whether the printer is being configured.
        /// </summary>
        [DataMember]
        public bool IsInConfiguration { get; set; }

        /// <summary>
        /// Whether the printer shows metric units.
        /// </summary>
        [DataMember]
        public bool IsMetric { get; set; }

        /// <summary>
        /// The media colour jobs are printed on when they ask for no media.
        /// </summary>
        [DataMember]
        public long DefaultColorMediaId { get; set; }

        /// <summary>
        /// The media monochrome jobs are printed on when they ask for no media.
        /// </summary>
        [DataMember]
        public long DefaultMonoMediaId { get; set; }

        /// <summary>
        /// The colorants a monochrome job can be printed with.
        /// </summary>
        [DataMember]
        public List<LantavoColorantColor> PossibleMonochromePlaneColorants { get; set; }

        /// <summary>
        /// The media type slots of the printer; only the host printer has them.
        /// </summary>
        [DataMember]
        public LantavoMediaTypeSlots MediaTypeSlots { get; set; }

        /// <summary>
        /// Tells what a new set-up of the printer changes against this one: its name
        /// (<see cref="LantavoTargetChangeTypes.HostPrinterName"/>), its margins
        /// (<see cref="LantavoTargetChangeTypes.PrinterMarginSetting"/>), its wastage limit
        /// (<see cref="LantavoTargetChangeTypes.PrinterMediaSizeSetting"/>) and its other settings (pause, default
        /// media, exit tray, connection, print service: <see cref="LantavoTargetChangeTypes.HostPrinterSetting"/>).
        /// </summary>
        /// <param name="other">The new set-up.</param>
        public LantavoTargetChangeTypes ChangesBetweenPrinters(LantavoInstalledPrinter other)
        {
            var changes = LantavoTargetChangeTypes.None;
            if (other == null)
            {
                return changes;
            }

            if (DisplayName != other.DisplayName || PrinterDescription?.DisplayName != other.PrinterDescription?.DisplayName)
            {
                changes |= LantavoTargetChangeTypes.HostPrinterName;
            }

            var margins = Margins ?? new Dictionary<LantavoMarginType, LantavoMargin>();
            var otherMargins = other.Margins ?? new Dictionary<LantavoMarginType, LantavoMargin>();
            if (margins.Count != otherMargins.Count || margins.Any(x => !otherMargins.TryGetValue(x.Key, out LantavoMargin y)
                || x.Value?.Left != y?.Left || x.Value?.Top != y?.Top || x.Value?.Right != y?.Right || x.Value?.Bottom != y?.Bottom))
            {
                changes |= LantavoTargetChangeTypes.PrinterMarginSetting;
            }

            if (Placement?.MaximumWastage != other.Placement?.MaximumWastage)
            {
                changes |= LantavoTargetChangeTypes.PrinterMediaSizeSetting;
            }

            LantavoConnectionBase connection = ActiveConnection;
            LantavoConnectionBase otherConnection = other.ActiveConnection;
            if (IsPaused != other.IsPaused || IsMetric != other.IsMetric || DefaultColorMediaId != other.DefaultColorMediaId
                || DefaultMonoMediaId != other.DefaultMonoMediaId || PrintServiceId != other.PrintServiceId
                || ExitTrayConfiguration?.Default != other.ExitTrayConfiguration?.Default
                || connection?.GetType() != otherConnection?.GetType()
                || (connection as LantavoConnectionFolder)?.FolderName != (otherConnection as LantavoConnectionFolder)?.FolderName)
            {
                changes |= LantavoTargetChangeTypes.HostPrinterSetting;
            }

            return changes;
        }

        /// <summary>
        /// The media type slots the printer has; null when it has no slot information.
        /// </summary>
        public IEnumerable<LantavoMediaTypeSlot> AvailableMediaTypeSlots => MediaTypeSlots?.Slots;

        /// <summary>
        /// Gives the locations of the exit trays the printer reports, as flags; None when it reports none.
        /// </summary>
        public LantavoExitTrayLocation GetAvailableExitTrayLocations()
        {
            return (PrinterStateInfo?.ExitTray ?? new List<LantavoExitTray>())
                .Aggregate(LantavoExitTrayLocation.None, (locations, tray) => locations | tray.Location);
        }
    }
}
