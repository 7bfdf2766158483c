namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// One panel of one page of a job as the graphics engine prints it: what is read, how it is scaled, rotated, coloured and labelled, and where and on what it is printed.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoPrintObject
    {
        private const double DefaultRasterResolution = 400;

        /// <summary>
        /// Creates a print object with nothing set: no exit tray, folding program or delay (-1), scale 1.
        /// </summary>
        public LantavoPrintObject()
        {
            CoreDetail = new LantavoCoreDetail();
            AccountingFields = new Dictionary<string, string>();
            PrintPosition = new LantavoMillimeterPosition();
            Scaling = 1d;
            WhiteBorder = new LantavoMillimeterBorder(0);
            MediaSizeId = -1;
            ExitTray = -1;
            FoldingProgram = -1;
            DelayForNextPage = -1;
            ImageEnhancement = -1;
        }

        /// <summary>
        /// The id (the id of the job object it prints).
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The id of the job.
        /// </summary>
        [DataMember]
        public long JobId { get; set; }

        /// <summary>
        /// The id of the job panel.
        /// </summary>
        [DataMember]
        public long JobPanelId { get; set; }

        /// <summary>
        /// The set number, from 0.
        /// </summary>
        [DataMember]
        public int SetNumber { get; set; }

        /// <summary>
        /// The copy number, from 0.
        /// </summary>
        [DataMember]
        public int CopyNumber { get; set; }

        /// <summary>
        /// The index of the page in the file.
        /// </summary>
        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// The index of the page among the pages of the job.
        /// </summary>
        [DataMember]
        public int PrintRelatedPageIndex { get; set; }

        /// <summary>
        /// The print task the object belongs to.
        /// </summary>
        [DataMember]
        public LantavoPrintTask PrintTask { get; set; }

        /// <summary>
        /// The processing status of the job object the print object prints.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses Status { get; set; }

        /// <summary>
        /// What printing the object cost (roll, planes, time), filled in as it is printed.
        /// </summary>
        [DataMember]
        public LantavoCostTrackingData CostTrackingData { get; set; }

        /// <summary>
        /// The face the prints lie on in the exit tray.
        /// </summary>
        [DataMember]
        public LantavoPaperOrder ExitPaperOrder { get; set; }

        /// <summary>
        /// Where the exit tray the object leaves the printer through lies.
        /// </summary>
        [DataMember]
        public LantavoExitTrayLocation ExitTrayLocation { get; set; }

        /// <summary>
        /// The print setting of the job area (nesting and the like).
        /// </summary>
        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        /// <summary>
        /// The files of the object in the engine's pool.
        /// </summary>
        [DataMember]
        public LantavoCoreDetail CoreDetail { get; set; }

        /// <summary>
        /// The type of the file.
        /// </summary>
        [DataMember]
        public LantavoFileType FileType { get; set; }

        /// <summary>
        /// The format of a raster file.
        /// </summary>
        [DataMember]
        public LantavoImageDataFormat ImageDataFormat { get; set; }

        /// <summary>
        /// What size detection found out about the page.
        /// </summary>
        [DataMember]
        public LantavoPageDetail PageDetail { get; set; }

        /// <summary>
        /// The name of the file as it was sent.
        /// </summary>
        [DataMember]
        public string OriginalFileName { get; set; }

        /// <summary>
        /// The fingerprint of the file.
        /// </summary>
        [DataMember]
        public string PrintFileFingerprint { get; set; }

        /// <summary>
        /// The profile file extracted from the file; null for none.
        /// </summary>
        [DataMember]
        public string ExtractedIccProfileFileName { get; set; }

        /// <summary>
        /// The title of the job.
        /// </summary>
        [DataMember]
        public string JobTitle { get; set; }

        /// <summary>
        /// The owner of the job.
        /// </summary>
        [DataMember]
        public string JobOwner { get; set; }

        /// <summary>
        /// The display name of the user.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// The accounting values by the names of their fields.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> AccountingFields { get; set; }

        /// <summary>
        /// The print quality.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>
        /// A print quality that replaces PrintQualitySetting for the filters; null for none.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting EffectivePrintQualitySetting { get; set; }

        /// <summary>
        /// How HP-GL is read.
        /// </summary>
        [DataMember]
        public LantavoHpglSetting HpglSetting { get; set; }

        /// <summary>
        /// How PostScript and PDF are rendered.
        /// </summary>
        [DataMember]
        public LantavoPsSetting PsSetting { get; set; }

        /// <summary>
        /// The system wide settings of how files are read.
        /// </summary>
        [DataMember]
        public LantavoFileFormatSetting FileFormatSetting { get; set; }

        /// <summary>
        /// The thinnest HP-GL line in points.
        /// </summary>
        [DataMember]
        public double HpglMinimumLineWidth { get; set; }

        /// <summary>
        /// The lightest HP-GL halftone.
        /// </summary>
        [DataMember]
        public double HpglMinimumGrayscale { get; set; }

        /// <summary>
        /// The HP-GL line width below which lines are snapped to solid.
        /// </summary>
        [DataMember]
        public double HpglMinimumDitheredLineWidth { get; set; }

        /// <summary>
        /// The thinnest DWF line weight.
        /// </summary>
        [DataMember]
        public int DwfMinimumLineWeight { get; set; }

        /// <summary>
        /// The filters of a scan that is printed; null for none.
        /// </summary>
        [DataMember]
        public LantavoFilterChain ScanToFileFilterChain { get; set; }

        /// <summary>
        /// Whether only the inked area of the page is printed.
        /// </summary>
        [DataMember]
        public bool IsInkedArea { get; set; }

        /// <summary>
        /// The area of the page that is printed.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle AreaRectangle { get; set; }

        /// <summary>
        /// The panel of the (scaled and rotated) area this object prints.
        /// </summary>
        [DataMember]
        public LantavoMillimeterRectangle PanelRectangle { get; set; }

        /// <summary>
        /// Where the panel is placed on the medium.
        /// </summary>
        [DataMember]
        public LantavoMillimeterPosition PrintPosition { get; set; }

        /// <summary>
        /// The scale of the area.
        /// </summary>
        [DataMember]
        public double Scaling { get; set; }

        /// <summary>
        /// A further horizontal scale (fit to medium); 0 or less for none.
        /// </summary>
        [DataMember]
        public double AdditionalScaleFactorX { get; set; }

        /// <summary>
        /// A further vertical scale; 0 or less for none.
        /// </summary>
        [DataMember]
        public double AdditionalScaleFactorY { get; set; }

        /// <summary>
        /// The rotation the area is printed with.
        /// </summary>
        [DataMember]
        public LantavoRotation EffectiveRotation { get; set; }

        /// <summary>
        /// Whether the print is mirrored.
        /// </summary>
        [DataMember]
        public LantavoMirroring Mirroring { get; set; }

        /// <summary>
        /// Where the print is placed across the roll.
        /// </summary>
        [DataMember]
        public LantavoAnchorRoll AnchorRoll { get; set; }

        /// <summary>
        /// The output resolution.
        /// </summary>
        [DataMember]
        public LantavoResolution PrintResolution { get; set; }

        /// <summary>
        /// The unprintable margins of the printer.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorder PrinterBorder { get; set; }

        /// <summary>
        /// The white border around the print.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorder WhiteBorder { get; set; }

        /// <summary>
        /// Whether the print is cropped at the printer's margins.
        /// </summary>
        [DataMember]
        public bool DoCropOnPrinterMargins { get; set; }

        /// <summary>
        /// The stamp; null for none.
        /// </summary>
        [DataMember]
        public LantavoStampSetting Stamp { get; set; }

        /// <summary>
        /// Whether the evaluation stamp is printed (the feature is not licensed).
        /// </summary>
        [DataMember]
        public bool UseSpecialDemoStamp { get; set; }

        /// <summary>
        /// The technical label; null for none.
        /// </summary>
        [DataMember]
        public LantavoTechnicalLabelSetting TechnicalLabel { get; set; }

        /// <summary>
        /// The medium and the print mode.
        /// </summary>
        [DataMember]
        public LantavoMediaPrintModeVersionPath MediaPrintModeVersionPath { get; set; }

        /// <summary>
        /// The id of the medium as the engine knows it.
        /// </summary>
        [DataMember]
        public long MediaId { get; set; }

        /// <summary>
        /// The id of the media size; -1 for none.
        /// </summary>
        [DataMember]
        public long MediaSizeId { get; set; }

        /// <summary>
        /// The printer's code of the media size.
        /// </summary>
        [DataMember]
        public string MediaSizePrinterSpecificId { get; set; }

        /// <summary>
        /// The width of the roll in millimetres.
        /// </summary>
        [DataMember]
        public double RollWidth { get; set; }

        /// <summary>
        /// The index of the feeder used; uint.MaxValue for none.
        /// </summary>
        [DataMember]
        public uint UsedFeederIndex { get; set; }

        /// <summary>
        /// The kind of feeder the job asks for.
        /// </summary>
        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }

        /// <summary>
        /// The exit tray; -1 for the default.
        /// </summary>
        [DataMember]
        public int ExitTray { get; set; }

        /// <summary>
        /// The folding program; -1 for none.
        /// </summary>
        [DataMember]
        public int FoldingProgram { get; set; }

        /// <summary>
        /// The delay before the next page; -1 for none.
        /// </summary>
        [DataMember]
        public int DelayForNextPage { get; set; }

        /// <summary>
        /// The image enhancement; -1 for the print mode's.
        /// </summary>
        [DataMember]
        public int ImageEnhancement { get; set; }

        /// <summary>
        /// The print densities; null for the printer's.
        /// </summary>
        [DataMember]
        public LantavoPrintDensity PrintDensity { get; set; }

        /// <summary>
        /// The colorant monochrome output is printed with.
        /// </summary>
        [DataMember]
        public LantavoColorantColor MonochromeColorant { get; set; }

        /// <summary>
        /// The folder of a folder connection; empty for others.
        /// </summary>
        [DataMember]
        public string PrinterOutPath { get; set; }

        /// <summary>
        /// The id of the printer's template.
        /// </summary>
        [DataMember]
        public Guid PrinterTemplateId { get; set; }

        /// <summary>
        /// The progress of printing in percent.
        /// </summary>
        [DataMember]
        public double Progress { get; set; }

        /// <summary>
        /// The technical label's program name.
        /// </summary>
        [DataMember]
        public string ProgramNameHint { get; set; }

        /// <summary>
        /// The technical label's program version.
        /// </summary>
        [DataMember]
        public string ProgramVersionHint { get; set; }

        /// <summary>
        /// The technical label's source resolution.
        /// </summary>
        [DataMember]
        public string SourceDpiHint { get; set; }

        /// <summary>
        /// The technical label's output resolution.
        /// </summary>
        [DataMember]
        public string OutputDpiHint { get; set; }

        /// <summary>
        /// The technical label's printer, medium and print mode.
        /// </summary>
        [DataMember]
        public string PrinterHint { get; set; }

        /// <summary>
        /// The technical label's colour management.
        /// </summary>
        [DataMember]
        public string ColorManagementHint { get; set; }

        /// <summary>
        /// The technical label's file specific presets.
        /// </summary>
        [DataMember]
        public string FileSpecificPresetHint { get; set; }

        /// <summary>
        /// The technical label's filters.
        /// </summary>
        [DataMember]
        public string FilterHint { get; set; }

        /// <summary>
        /// The technical label's scale.
        /// </summary>
        [DataMember]
        public string ScaleHint { get; set; }

        /// <summary>
        /// The technical label's job number.
        /// </summary>
        [DataMember]
        public string JobNumberHint { get; set; }

        /// <summary>
        /// The technical label's job owner.
        /// </summary>
        [DataMember]
        public string JobOwnerHint { get; set; }

        /// <summary>
        /// The technical label's accounting fields.
        /// </summary>
        [DataMember]
        public string AccountingHint { get; set; }

        /// <summary>
        /// The technical label's page, set and copy number.
        /// </summary>
        [DataMember]
        public string PageSetCopyNumberHint { get; set; }

        /// <summary>
        /// The technical label's job title.
        /// </summary>
        [DataMember]
        public string JobTitleHint { get; set; }

        /// <summary>
        /// The technical label's file name.
        /// </summary>
        [DataMember]
        public string FileNameHint { get; set; }

        /// <summary>
        /// Whether the object is printed in black and white or grey.
        /// </summary>
        public bool IsMonochrome => PrintQualitySetting != null && (PrintQualitySetting.ColorMode == LantavoColorMode.Monochrome || PrintQualitySetting.ColorMode == LantavoColorMode.GrayScale);

        /// <summary>
        /// The resolution the file is read at: the resolution of a raster page (400 dpi when the page has none),
        /// otherwise the render resolution of the print mode, or the output resolution when the print mode has none.
        /// </summary>
        public LantavoResolution GetEffectiveRenderResolution()
        {
            if (PageDetail is LantavoRasterPageDetail rasterPageDetail)
            {
                return rasterPageDetail.Resolution != null && rasterPageDetail.Resolution.HorizontalDpi > 0
                    ? rasterPageDetail.Resolution
                    : new LantavoResolution(DefaultRasterResolution);
            }

            int renderDpi = MediaPrintModeVersionPath?.PrintModeVersion?.RenderDpi ?? 0;
            return renderDpi > 0 ? new LantavoResolution(renderDpi) : PrintResolution;
        }

        /// <summary>
        /// The text of the technical label: the hints of the chosen fields that have a text, one after the other, separated by " | ".
        /// </summary>
        public string GetTechnicalLabelText()
        {
            var fields = TechnicalLabel?.LabelFields ?? LantavoTechnicalLabelFields.None;
            var hints = new[]
            {
                Tuple.Create(LantavoTechnicalLabelFields.JobNumber, JobNumberHint),
                Tuple.Create(LantavoTechnicalLabelFields.JobOwner, JobOwnerHint),
                Tuple.Create(LantavoTechnicalLabelFields.JobTitle, JobTitleHint),
                Tuple.Create(LantavoTechnicalLabelFields.FileName, FileNameHint),
                Tuple.Create(LantavoTechnicalLabelFields.PageSetCopyNumber, PageSetCopyNumberHint),
                Tuple.Create(LantavoTechnicalLabelFields.Accounting, AccountingHint),
                Tuple.Create(LantavoTechnicalLabelFields.ProgramName, ProgramNameHint),
                Tuple.Create(LantavoTechnicalLabelFields.ProgramVersion, ProgramVersionHint),
                Tuple.Create(LantavoTechnicalLabelFields.Printer, PrinterHint),
                Tuple.Create(LantavoTechnicalLabelFields.OutputDpi, OutputDpiHint),
                Tuple.Create(LantavoTechnicalLabelFields.SourceDpi, SourceDpiHint),
                Tuple.Create(LantavoTechnicalLabelFields.ColorManagement, ColorManagementHint),
                Tuple.Create(LantavoTechnicalLabelFields.FileSpecificPreset, FileSpecificPresetHint),
                Tuple.Create(LantavoTechnicalLabelFields.Filter, FilterHint),
                Tuple.Create(LantavoTechnicalLabelFields.Scale, ScaleHint),
            };

            return string.Join(" | ", hints.Where(hint => fields.HasFlag(hint.Item1) && !string.IsNullOrWhiteSpace(hint.Item2)).Select(hint => hint.Item2));
        }
    }
}
