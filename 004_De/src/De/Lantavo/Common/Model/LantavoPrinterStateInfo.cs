namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state a printer reports: its feeders, exit trays and media sizes.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateInfo
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterStateInfo()
        {
            State = new LantavoPrinterStateBidi();
            BidiState = new LantavoBidiStateInfo();
            ProductInfo = new LantavoProductInfo();
            Feeders = new List<LantavoFeeder>();
            ColorantCartridges = new List<LantavoColorantCartridge>();
            ExtraCartridges = new ObservableCollection<LantavoExtraCartridge>();
            ExitTray = new List<LantavoExitTray>();
            MediaSizes = new LantavoMediaSizeList();
            PrinterSpecific = new LantavoPrinterStatePrinterSpecific();
        }

        /// <summary>
        /// The feeders.
        /// </summary>
        [DataMember]
        public List<LantavoFeeder> Feeders { get; set; }

        /// <summary>
        /// Gets or sets the printer's colorant cartridges.
        /// </summary>
        [DataMember]
        public List<LantavoColorantCartridge> ColorantCartridges { get; set; }

        /// <summary>
        /// Gets or sets the printer's other cartridges (the web cleaner).
        /// </summary>
        [DataMember]
        public ObservableCollection<LantavoExtraCartridge> ExtraCartridges { get; set; }

        /// <summary>
        /// Gives a state read from data without cartridges empty cartridge lists, as the constructor does.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            ColorantCartridges = new List<LantavoColorantCartridge>();
            ExtraCartridges = new ObservableCollection<LantavoExtraCartridge>();
        }

        /// <summary>
        /// The exit trays.
        /// </summary>
        [DataMember]
        public List<LantavoExitTray> ExitTray { get; set; }

        /// <summary>
        /// The media sizes.
        /// </summary>
        [DataMember]
        public LantavoMediaSizeList MediaSizes { get; set; }

        /// <summary>
        /// The printer's errors and activities.
        /// </summary>
        /// <summary>
        /// Gets or sets whether the printer answers on its bidirectional connection.
        /// </summary>
        [DataMember]
        public LantavoBidiStateInfo BidiState { get; set; }

        /// <summary>
        /// Gets or sets what the printer reports about itself (its serial number).
        /// </summary>
        [DataMember]
        public LantavoProductInfo ProductInfo { get; set; }

        [DataMember]
        public LantavoPrinterStateBidi State { get; set; }

        /// <summary>
        /// The folder; null when the printer has none.
        /// </summary>
        [DataMember]
        public LantavoFinishingDevice Folder { get; set; }

        /// <summary>
        /// The state only some kinds of printer report.
        /// </summary>
        [DataMember]
        public LantavoPrinterStatePrinterSpecific PrinterSpecific { get; set; }

        /// <summary>
        /// Takes over the state another report gives. A reset takes everything; the other modes keep what the
        /// report leaves empty (no feeders, no exit trays, no flags). The media values taken over are marked with
        /// the mode, so it is known who set them.
        /// </summary>
        /// <param name="source">The state reported.</param>
        /// <param name="updateMode">Who reports it.</param>
        public void Merge(LantavoPrinterStateInfo source, LantavoUpdateMode updateMode)
        {
            if (source == null)
            {
                return;
            }

            bool reset = updateMode == LantavoUpdateMode.Reset;
            if (reset || (source.Feeders != null && source.Feeders.Any()))
            {
                Feeders = (source.Feeders ?? new List<LantavoFeeder>()).DeepClone();
                foreach (LantavoLoadedMedia media in Feeders.Select(x => x.LoadedMedia).Where(x => x != null))
                {
                    media.MediaIdBidi.UpdateMode = updateMode;
                    media.MediaTypeBidi.UpdateMode = updateMode;
                }
            }

            // The cartridges are updated in place, so whoever watches a cartridge's state hears its changes.
            foreach (LantavoColorantCartridge reported in source.ColorantCartridges ?? new List<LantavoColorantCartridge>())
            {
                LantavoColorantCartridge cartridge = ColorantCartridges.FirstOrDefault(x => x.Index == reported.Index);
                if (cartridge == null)
                {
                    ColorantCartridges.Add(cartridge = new LantavoColorantCartridge { Index = reported.Index });
                }

                cartridge.Name = reported.Name;
                cartridge.Color = reported.Color ?? cartridge.Color;
                cartridge.Level = reported.Level ?? cartridge.Level;
                cartridge.State.Errors = reported.State?.Errors ?? cartridge.State.Errors;
                cartridge.State.Warnings = reported.State?.Warnings ?? cartridge.State.Warnings;
            }

            foreach (LantavoExtraCartridge reported in source.ExtraCartridges ?? new ObservableCollection<LantavoExtraCartridge>())
            {
                LantavoExtraCartridge cartridge = ExtraCartridges.FirstOrDefault(x => x.Type == reported.Type);
                if (cartridge == null)
                {
                    ExtraCartridges.Add(cartridge = new LantavoExtraCartridge { Type = reported.Type });
                }

                cartridge.State.Errors = reported.State?.Errors ?? cartridge.State.Errors;
                cartridge.State.Warnings = reported.State?.Warnings ?? cartridge.State.Warnings;
            }

            if (reset || (source.ExitTray != null && source.ExitTray.Any()))
            {
                ExitTray = (source.ExitTray ?? new List<LantavoExitTray>()).DeepClone();
            }

            MediaSizes = source.MediaSizes?.DeepClone() ?? (reset ? null : MediaSizes);
            Folder = source.Folder?.DeepClone() ?? (reset ? null : Folder);
            if (source.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi != null || reset)
            {
                PrinterSpecific = source.PrinterSpecific?.DeepClone() ?? new LantavoPrinterStatePrinterSpecific();
            }

            if (reset || source.State.Errors != 0)
            {
                State.Errors = source.State.Errors;
            }

            if (reset || source.State.Warnings != 0)
            {
                State.Warnings = source.State.Warnings;
            }

            if (reset || source.State.Activities != 0)
            {
                State.Activities = source.State.Activities;
            }

            if (reset || (source.BidiState != null && source.BidiState.State != LantavoBidiState.Unknown))
            {
                BidiState.State = source.BidiState?.State ?? LantavoBidiState.Unknown;
            }

            if (reset || !string.IsNullOrEmpty(source.ProductInfo?.SerialNumber))
            {
                ProductInfo = source.ProductInfo?.DeepClone() ?? new LantavoProductInfo();
            }
        }

        /// <summary>
        /// Forgets what the printer reported: the loaded media of the feeders, the errors and the warnings. The
        /// feeders themselves, the exit trays and the counters stay.
        /// </summary>
        /// <param name="updateMode">Who resets the state.</param>
        public void ResetContent(LantavoUpdateMode updateMode)
        {
            foreach (LantavoFeeder feeder in Feeders)
            {
                feeder.LoadedMedia = new LantavoLoadedMedia();
                feeder.LoadedMedia.MediaIdBidi.UpdateMode = updateMode;
                feeder.LoadedMedia.MediaTypeBidi.UpdateMode = updateMode;
            }

            State.Errors = 0;
            State.Warnings = 0;
        }

        /// <summary>
        /// Tells what a new report changes against this state: the loaded media of the feeders
        /// (<see cref="LantavoTargetChangeTypes.Feeder"/>) or the errors, warnings and activities, either of
        /// them a change of the printer's state (<see cref="LantavoTargetChangeTypes.HostPrinterStateChanged"/>).
        /// </summary>
        /// <param name="other">The new report.</param>
        public LantavoTargetChangeTypes ChangesBetweenPrinterStates(LantavoPrinterStateInfo other)
        {
            var changes = LantavoTargetChangeTypes.None;
            if (other == null)
            {
                return changes;
            }

            bool feedersEqual = Feeders.Count == other.Feeders.Count && Feeders.All(x =>
            {
                LantavoFeeder y = other.Feeders.FirstOrDefault(z => z.Index == x.Index);
                return y != null && x.Installed?.Installed == y.Installed?.Installed
                    && x.LoadedMedia?.MediaIdBidi?.MediaId == y.LoadedMedia?.MediaIdBidi?.MediaId
                    && (x.LoadedMedia?.MediaTypeBidi?.ValueEquals(y.LoadedMedia?.MediaTypeBidi) ?? y.LoadedMedia?.MediaTypeBidi == null)
                    && x.LoadedMedia?.MediaSize?.X == y.LoadedMedia?.MediaSize?.X
                    && x.LoadedMedia?.MediaSize?.Y == y.LoadedMedia?.MediaSize?.Y;
            });
            if (!feedersEqual)
            {
                changes |= LantavoTargetChangeTypes.Feeder | LantavoTargetChangeTypes.HostPrinterStateChanged;
            }

            if (State.Errors != other.State.Errors || State.Warnings != other.State.Warnings || State.Activities != other.State.Activities)
            {
                changes |= LantavoTargetChangeTypes.HostPrinterStateChanged;
            }

            return changes;
        }
    }
}
