namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using De.Lantavo.Printer;

    /// <summary>
    /// What the graphics engine needs to know of a printer: its connection, setup, template, limits and state.
    /// </summary>
    [DataContract]
    public class LantavoPrinterInfo
    {
        private LantavoConnectionBase _activeConnection;

        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterInfo()
        {
            Placement = new LantavoPrinterPlacementSetting();
            Margins = new Dictionary<LantavoMarginType, LantavoMargin>();
            Template = new LantavoPrinterTemplate();
            MaximumSize = new LantavoMillimeterExtent();
            MinimumSize = new LantavoMillimeterExtent();
            PrinterStateInfo = new LantavoPrinterStateInfo();
            PrinterDescription = new LantavoPrinterDescription();
            Connections = new LantavoPrinterConnections();
            ExitTrayConfiguration = new LantavoExitTrayConfiguration();
            LantavoHeader = new LantavoHeader();
        }

        /// <summary>
        /// The connection in use.
        /// </summary>
        [DataMember]
        public LantavoConnectionBase ActiveConnection
        {
            get => Connections?.Active ?? _activeConnection;
            set => _activeConnection = value;
        }

        /// <summary>
        /// The engine setup of the printer's port; may refer to %RESOURCEPATH%.
        /// </summary>
        [DataMember]
        public string GffSetup { get; set; }

        /// <summary>
        /// Further engine setup written before the printer group.
        /// </summary>
        [DataMember]
        public string GffSetupEx { get; set; }

        /// <summary>
        /// The template the printer is made from.
        /// </summary>
        [DataMember]
        public LantavoPrinterTemplate Template { get; set; }

        /// <summary>
        /// The largest printable size.
        /// </summary>
        [DataMember]
        public LantavoMillimeterExtent MaximumSize { get; set; }

        /// <summary>
        /// The smallest printable size.
        /// </summary>
        [DataMember]
        public LantavoMillimeterExtent MinimumSize { get; set; }

        /// <summary>
        /// The state the printer reports.
        /// </summary>
        [DataMember]
        public LantavoPrinterStateInfo PrinterStateInfo { get; set; }

        /// <summary>
        /// What the printer is: its maker, model and name, and whether it prints colour.
        /// </summary>
        [DataMember]
        public LantavoPrinterDescription PrinterDescription { get; set; }

        /// <summary>
        /// The placement settings (wastage limit).
        /// </summary>
        [DataMember]
        public LantavoPrinterPlacementSetting Placement { get; set; }

        /// <summary>
        /// The printer's margins by kind.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public Dictionary<LantavoMarginType, LantavoMargin> Margins { get; set; }

        /// <summary>
        /// The printer's margin of the given kind; null when the printer has none of that kind.
        /// </summary>
        public LantavoMargin PrinterMargin(LantavoMarginType marginType)
        {
            return Margins != null && Margins.TryGetValue(marginType, out LantavoMargin margin) ? margin : null;
        }

        /// <summary>
        /// The printer's margin of the given kind as a border; null when the printer has none of that kind.
        /// </summary>
        public LantavoMillimeterBorderPlain PrinterMillimeterBorder(LantavoMarginType marginType)
        {
            LantavoMargin margin = PrinterMargin(marginType);
            return margin == null ? null : new LantavoMillimeterBorderPlain { Left = margin.Left, Top = margin.Top, Right = margin.Right, Bottom = margin.Bottom };
        }

        /// <summary>
        /// Gives the sizes of the media loaded in the printer's installed feeders of a type.
        /// </summary>
        /// <param name="mediaId">Only the feeders holding the media of this id; empty for any media.</param>
        /// <param name="feederType">The type of the feeders.</param>
        /// <param name="feederIndex">Only the feeder of this index; -1 for any feeder.</param>
        public IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(string mediaId, LantavoFeederType feederType, int feederIndex)
        {
            return (PrinterStateInfo?.Feeders ?? Enumerable.Empty<LantavoFeeder>())
                .Where(x => x.Type == feederType && x.Installed?.Installed == true && x.LoadedMedia?.MediaSize != null
                            && (feederIndex == -1 || x.Index == feederIndex)
                            && (string.IsNullOrEmpty(mediaId) || x.LoadedMedia.MediaIdBidi?.MediaId == mediaId))
                .Select(x => new LantavoMillimeterSizePlain(x.LoadedMedia.MediaSize.X, x.LoadedMedia.MediaSize.Y))
                .ToList();
        }

        /// <summary>
        /// The header of the printer definition file (its version).
        /// </summary>
        [DataMember]
        public LantavoHeader LantavoHeader { get; set; }

        /// <summary>
        /// The connections the printer can be reached by; the active one is the <see cref="ActiveConnection"/>.
        /// </summary>
        [DataMember]
        public LantavoPrinterConnections Connections { get; set; }

        /// <summary>
        /// How the printer's exit trays are set up.
        /// </summary>
        [DataMember]
        public LantavoExitTrayConfiguration ExitTrayConfiguration { get; set; }

        /// <summary>
        /// Makes a printer to install from this definition: a deep copy named like the printer, not yet
        /// available and without an id.
        /// </summary>
        public LantavoInstalledPrinter ToInstalledPrinter()
        {
            LantavoPrinterInfo copy = this.DeepClone();
            return new LantavoInstalledPrinter
            {
                ActiveConnection = copy._activeConnection,
                GffSetup = copy.GffSetup,
                GffSetupEx = copy.GffSetupEx,
                Template = copy.Template,
                MaximumSize = copy.MaximumSize,
                MinimumSize = copy.MinimumSize,
                PrinterStateInfo = copy.PrinterStateInfo,
                PrinterDescription = copy.PrinterDescription,
                Placement = copy.Placement,
                Margins = copy.Margins,
                LantavoHeader = copy.LantavoHeader,
                Connections = copy.Connections,
                ExitTrayConfiguration = copy.ExitTrayConfiguration,
                DisplayName = copy.PrinterDescription?.DisplayName,
            };
        }
    }
}
