/*
 * Builds the text setups that the GraphicsEngine reads, each a run of slash parameters and named
 * groups made by LantavoGraphicsEngineParameterCreator and
 * LantavoGraphicsEngineParameterConverter. GetGraphicsEngineSetupDither chains a read step chosen
 * by file type, ICC filtering, quality, scaling, calibration, stamp and dither configuration.
 * GetPrintSetupInput and GetGraphicsEngineSetupPrint read a dithered file back, cut it to the
 * panel area and add mirroring, label and white border. GetGraphicsEngineSetupPrinter assembles
 * the output config and the plotter group for one printer. The class keeps no state beyond its
 * constants, but the raster read path writes ExtractedIccProfileFileName onto the print object,
 * and fragment order in each result matters.
 */
namespace De.Lantavo.GraphicsEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Common;
    using Common.Model;

    /// <summary>Get the setup for the GraphicsEngine.<br />
    /// Usually, these setups are nested string representations of parameters</summary>
    public static class LantavoGraphicsEngineSetupCreatorPrint
    {
        /// <summary>
        /// Placeholder searched for in the printer's GffSetup text. GetGraphicsEngineSetupPrinter
        /// replaces every occurrence with the template's ResourcePath, but only when that path is
        /// not blank; otherwise the placeholder stays in the text unchanged.
        /// </summary>
        private const string ALIAS_RESOURCEPATH = "%RESOURCEPATH%";

        /// <summary>
        /// Dots per inch written as a config dpi group when a raster source reports a horizontal
        /// resolution of 0.
        /// </summary>
        private const int DEFAULT_RESOLUTION_VALUE = 400;

        /// <summary>
        /// Profile file name used in GetIccFilteringIfNeeded as the icc_lab entry in every ICC
        /// group, and also as icc_out when the container's color space is Rgb, where the output is
        /// set to labu.
        /// </summary>
        private const string ICC_PROFILE_LAB = "lab.icm";

        /// <summary>Gets the GraphicsEngine postscript separation.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="iccContainer">The ICC container.</param>
        /// <param name="fallbackFont"></param>
        /// <returns></returns>
        public static string GetGraphicsEnginePostscriptSeparation(LantavoPrintObject printObject, LantavoIccContainer iccContainer, string fallbackFont)
        {
            // Passes true for separateMultipagePsOnly, so the Postscript read setup splits the
            // document into a temporary pgf file instead of reading one page. No rotation step is
            // appended here, unlike the dithering path through GetGraphicsEngineSetupFileRead.
            return GetGraphicsEngineSetupFileReadPostscript(printObject, iccContainer, true, fallbackFont);
        }

        /// <summary>Get the setup for the GraphicsEngine to print a banner.</summary>
        /// <param name="sheetContent">The sheet content.</param>
        /// <param name="resolution">The resolution.</param>
        /// <param name="pageHeight">Height of the page. In Millimeter.</param>
        /// <returns></returns>
        public static string GetGraphicsEngineSetupSeparatorSheet(string sheetContent, LantavoResolution resolution, double pageHeight)
        {
            // Resolution must be non-null and sheetContent must contain non-whitespace text; both
            // are checked before any string is built, so an empty banner fails with an exception
            // rather than giving an empty label.
            if (resolution == null)
            {
                throw new ArgumentNullException(nameof(resolution));
            }

            if (string.IsNullOrWhiteSpace(sheetContent))
            {
                throw new ArgumentException(@"empty sheet text", nameof(sheetContent));
            }

            // The resolution fragment is built first but emitted third, after the input and label
            // groups. Its trailing newline plus the newline added in the return leaves a blank
            // line in the output.
            var resolution2DpiString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(resolution) + Environment.NewLine;
            // Dummy input of 1 bit and 1 line whose len is the page height minus 40 mm, converted
            // to pixels at the horizontal dpi; a 297 mm page gives a length taken from 257 mm. The
            // banner text is then drawn as a label onto this input.
            var readInputToDummy = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                "in_dummy",
                LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", 1) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("lin", 1) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("len", (pageHeight - 40.0).FromMillimeterToPixel(resolution.HorizontalDpi)));
            // Label size scales with the horizontal dpi, so 700 dpi gives 100. Newlines in
            // sheetContent are replaced by character 7, and line_break is set to the numeric value
            // of '\a', which is also 7, so each original line break becomes a label line break
            // while word wrap stays off.
            var writeLabelToDummy = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                "win_label",
                LantavoGraphicsEngineParameterCreator.CreateParameterString("size", resolution.HorizontalDpi / 7.0) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("xpos", 0) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("render_size", 100) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("word_wrap", false) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("recalc_height", true) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("line_break", (int)Convert.ToByte('\a')) + " " +
                LantavoGraphicsEngineParameterCreator.CreateParameterString("text", sheetContent.Replace(Environment.NewLine, ((char)7).ToString())));
            // Fixed 20 mm border, converted to pixels with the same resolution; it is appended
            // last, after the 270-degree rotation step.
            var marginStringUserBorder = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(
                new LantavoMillimeterBorder(20.0),
                resolution);

            // Joins the fragments with newlines in this order: dummy input, label, resolution,
            // rotation by 270 degrees, border.
            return readInputToDummy + Environment.NewLine + writeLabelToDummy + Environment.NewLine + resolution2DpiString +
                Environment.NewLine + LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(LantavoRotation.Rotate270) +
                Environment.NewLine + marginStringUserBorder;
        }

        /// <summary>Gets the print setup output.</summary>
        /// <param name="printer">The printer.</param>
        /// <param name="referencePrintObject">The reference print object.</param>
        /// <param name="printerReturnInfoFileName">Name of the printer return information file.</param>
        /// <param name="printModeSetup">The print mode setup.</param>
        /// <returns></returns>
        public static string GetPrintSetupOutput(LantavoPrinterInfo printer, LantavoPrintObject referencePrintObject, string printerReturnInfoFileName, string printModeSetup)
        {
            // Same as GetGraphicsEngineSetupPrinter with one requested copy; all argument checks
            // happen in that method.
            return GetGraphicsEngineSetupPrinter(printer, referencePrintObject, printerReturnInfoFileName, printModeSetup, 1);
        }

        /// <summary>This Method creates the string that sets the Output configuration. It creates only
        ///     settings that pertain only to individual print objects If the settings are the same for all
        ///     print objects, they are placed in the output section of the complete ng-file</summary>
        /// <param name="printer">printer</param>
        /// <param name="printObject">PrintObject that is printed</param>
        /// <param name="printerReturnInfoFileName">Return file for printing info</param>
        /// <param name="printModeSetup">set up defined in setup - for color separation</param>
        /// <param name="requestedCopies">copies</param>
        /// <returns>string with all settings</returns>
        public static string GetGraphicsEngineSetupPrinter(LantavoPrinterInfo printer, LantavoPrintObject printObject, string printerReturnInfoFileName, string printModeSetup, int requestedCopies)
        {
            // Printer and print object are required and the copy count must be 1 or more; zero or
            // negative requests are rejected before any setup text is made.
            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            if (requestedCopies < 1)
            {
                throw new ArgumentException("Number must be at least 1", nameof(requestedCopies));
            }

            // Output config group with the print mode's X and Y resolution and the requested copy
            // count as try_copies. It is the first fragment of the result and ends with a newline.
            var drawResolutionString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                           "config",
                                           LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", printObject.MediaPrintModeVersionPath.PrintModeVersion.ResolutionX)
                                           + LantavoGraphicsEngineParameterCreator.CreateParameterString("y_dpi", printObject.MediaPrintModeVersionPath.PrintModeVersion.ResolutionY)
                                           + LantavoGraphicsEngineParameterCreator.CreateParameterString("try_copies", requestedCopies)) + Environment.NewLine;

            // The output color space follows only the number of planes in the print mode, not
            // which colorants they are: 4 planes give Cmyk, 1 plane gives Monochrome, and any
            // other count, such as 3 or 6, stays Rgb.
            var colorSpace = LantavoFilterChainColorSpace.Rgb;
            if (printObject.MediaPrintModeVersionPath.PrintModeVersion.BasicParameter.Planes.Count == 4)
            {
                colorSpace = LantavoFilterChainColorSpace.Cmyk;
            }
            else if (printObject.MediaPrintModeVersionPath.PrintModeVersion.BasicParameter.Planes.Count == 1)
            {
                colorSpace = LantavoFilterChainColorSpace.Monochrome;
            }

            string goToColorSpace;
            string portBuffer;
            string makeOutputConfig;
            string tryInfo;
            string plotterFeeder;
            string outTrayIndex;
            string stringOutPath;
            string gffSetupEx;
            string foldProgram;
            string justification;

            // Monochrome falls into the default branch, so a one-plane print mode writes no
            // color_space parameter. Rgb and Cmyk write an output color space ending in a space so
            // the next fragment can follow directly.
            switch (colorSpace)
            {
                default:
                    goToColorSpace = string.Empty;
                    break;
                case LantavoFilterChainColorSpace.Rgb:
                    goToColorSpace = "/color_space=output=rgb ";
                    break;
                case LantavoFilterChainColorSpace.Cmyk:
                    goToColorSpace = "/color_space=output=cmyk ";
                    break;
            }

            // Extra printer setup text, normalized by the parameter creator; it is placed before
            // the plotter group, not inside it.
            gffSetupEx = string.Empty;
            if (!string.IsNullOrEmpty(printer.GffSetupEx))
            {
                gffSetupEx = LantavoGraphicsEngineParameterCreator.NormalizeString(printer.GffSetupEx);
            }

            // Printer setup text that opens the plotter group. Any %RESOURCEPATH% placeholder is
            // expanded from the template before normalizing; with a blank resource path the text
            // is used unchanged.
            portBuffer = string.Empty;
            if (!string.IsNullOrEmpty(printer.GffSetup))
            {
                string gffSetup;
                if (!string.IsNullOrWhiteSpace(printer.Template.ResourcePath))
                {
                    gffSetup = printer.GffSetup.Replace(ALIAS_RESOURCEPATH, printer.Template.ResourcePath);
                }
                else
                {
                    gffSetup = printer.GffSetup;
                }

                portBuffer = LantavoGraphicsEngineParameterCreator.NormalizeString(gffSetup);
            }

            // Folder connections contribute their folder as a directory parameter right after the
            // printer setup text; OpenApi and other connection types contribute nothing.
            stringOutPath = GetOutPath(printer.ActiveConnection);

            // Maximum media size plus one block of size, medium and availability parameters per
            // installed feeder with loaded media; see GetRollSettingForGff.
            makeOutputConfig = GetRollSettingForGff(printer);

            // Collects device options in this order: monochrome colorant override, output tray,
            // folding program, delay and print density. A value of -1 on the print object means
            // not set and skips the matching parameter.
            plotterFeeder = string.Empty;
            // planes_override is only considered for Monochrome or Grayscale jobs; Black or None
            // colorants still add nothing.
            if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Monochrome
                || printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Grayscale)
            {
                plotterFeeder += GetMonochromeColorantSetup(printObject.MonochromeColorant);
            }

            // The output tray is written only when the requested index is not -1 and matches one
            // of the printer's known exit trays; an index with no match adds nothing.
            var outTObj = printer.PrinterStateInfo.ExitTray.FirstOrDefault(x => x.Index == printObject.ExitTray);
            outTrayIndex = (outTObj != null && printObject.ExitTray != -1)
                               ? LantavoGraphicsEngineParameterCreator.CreateParameterString("out_tray", outTObj.Index)
                               : string.Empty;
            if (printObject.ExitTray != -1)
            {
                plotterFeeder += outTrayIndex;
            }

            if (printObject.FoldingProgram != -1)
            {
                foldProgram = LantavoGraphicsEngineParameterCreator.CreateParameterString("fold_program_nr", printObject.FoldingProgram);
                plotterFeeder += foldProgram;
            }

            if (printObject.DelayForNextPage != -1)
            {
                var delayParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString(
                    "delay_for_prev_page",
                    printObject.DelayForNextPage);
                plotterFeeder += delayParameter;
            }

            // Print density uses the entry whose Mode equals ActiveDensity and writes its four
            // values in parentheses in K C M Y order with invariant culture, so values 1, 2, 3 and
            // 4 give (1 2 3 4). No matching entry adds nothing.
            if (printObject.PrintDensity != null)
            {
                var activeDensity = printObject.PrintDensity.Density.FirstOrDefault(x => x.Mode == printObject.PrintDensity.ActiveDensity);
                if (activeDensity != null)
                {
                    var printDensity = LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "print_density",
                        string.Format(CultureInfo.InvariantCulture, "({0} {1} {2} {3})", activeDensity.ValueK, activeDensity.ValueC, activeDensity.ValueM, activeDensity.ValueY));
                    plotterFeeder += printDensity;
                }
            }

            // Image enhancement is only written when the print mode declares it specified. The
            // print object's own value wins when it is 0 or more, otherwise the print mode's value
            // is used, and if both are below 0 nothing is added. The parameter name itself carries
            // the write_opt= prefix.
            if (printObject != null
                && printObject.MediaPrintModeVersionPath != null
                && printObject.MediaPrintModeVersionPath.PrintModeVersion != null
                && printObject.MediaPrintModeVersionPath.PrintModeVersion.ImageEnhancementSpecified)
            {
                var videoEnhancement = -1;

                if (printObject.ImageEnhancement > -1)
                {
                    videoEnhancement = printObject.ImageEnhancement;
                }
                else if (printObject.MediaPrintModeVersionPath.PrintModeVersion.ImageEnhancement > -1)
                {
                    videoEnhancement = printObject.MediaPrintModeVersionPath.PrintModeVersion.ImageEnhancement;
                }

                if (videoEnhancement > -1)
                {
                    printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("write_opt=image_enhancement", videoEnhancement);
                }
            }

            // The return info file parameter is added only for a non-empty file name; it lands
            // after the print mode setup in the plotter group.
            var printerReturnInfoFileString = string.Empty;
            if (!string.IsNullOrEmpty(printerReturnInfoFileName))
            {
                printerReturnInfoFileString = LantavoGraphicsEngineParameterCreator.CreateParameterString("return_info_file", printerReturnInfoFileName);
            }

            // Medium id in invariant culture, added for every job whatever the connection type.
            // Additions go to the local printModeSetup string only; the caller's string is not
            // changed.
            var mediaTypeForGe = printObject.MediaId.ToString(CultureInfo.InvariantCulture);
            printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("medium", mediaTypeForGe);

            // The feeder used by the print object is looked up by index among the printer's
            // feeders. Roll, tray and manual feeders map to roll, tray and tray_manual parameters;
            // an index with no match adds no feeder parameter.
            var feeder = printer.PrinterStateInfo.Feeders.FirstOrDefault(x => x.Index == printObject.UsedFeederIndex);
            if (feeder != null)
            {
                var feederParameter = string.Empty;
                switch (feeder.Type)
                {
                    case LantavoFeederType.Roll:
                        feederParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("roll", feeder.Index);
                        break;
                    case LantavoFeederType.Tray:
                        if (printer.ActiveConnection is LantavoConnectionOpenApi)
                        {
                            // tray front and tray should have the same number in OpenApi-Protocol. 
                            // cut-sheet roll is forbidden by GE. If you select cut-sheet roll is-set to error and that the printer will not be booked, then cut-sheet tray you will notice that the printer is not booked.
                            // Hence, we use roll to make this printer bookable in GE. It is assigned in the GE as cut-sheet roll 
                            feederParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("roll", feeder.Index);
                        }
                        else
                        {
                            // cut-sheet tray
                            feederParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("tray", feeder.Index);
                        }

                        break;
                    case LantavoFeederType.Manual:
                        // tray_manual is a bare flag with its own trailing space, unlike the
                        // indexed roll and tray parameters.
                        feederParameter = "tray_manual ";
                        break;
                }

                printModeSetup += feederParameter;
            }

            // OpenApi connections get extra media parameters: a media GUID built from media type
            // and id, smart_speed for monochrome override jobs, and a numeric paper width code
            // from the selected media size.
            if (printer.ActiveConnection is LantavoConnectionOpenApi)
            {
                var mediaRollName = string.Empty;

                var mediaType = printObject.MediaPrintModeVersionPath.MediaInfoVersion.MediaType.MediaTypeParameter;
                var mediaId = printObject.MediaPrintModeVersionPath.MediaId.ToString(CultureInfo.InvariantCulture);
                // The GUID comes from the media type parameter of the media info version and the
                // media id of the path, not from printObject.MediaId used for the medium parameter
                // above.
                var mediaTypeAndIdTuple = LantavoPrinterStatePrinterSpecificOpenApi.MediaTypeAndIdToMediaGuid(mediaType, mediaId);
                var mediaGuid = string.Empty;
                // Writes the GUID as 32 uppercase hex digits in ToByteArray order, which for the
                // first three groups is byte-reversed compared with the GUID's usual text form.
                // Each byte becomes two digits, so 0x0A becomes 0A.
                foreach (var byteValue in mediaTypeAndIdTuple.ToByteArray())
                {
                    mediaGuid += string.Format(CultureInfo.InvariantCulture, @"{0:X2}", byteValue);
                }

                var mediaTypeForGeParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("media_guid", mediaGuid);
                printModeSetup += mediaTypeForGeParameter;

                // A media size id of -1 means none selected. Otherwise the size with the same Id
                // supplies its PrinterSpecificId as the roll name, and an unknown id leaves the
                // name empty so no width code is written.
                if (printObject.MediaSizeId != -1)
                {
                    var currentMediaSize = printer.PrinterStateInfo.MediaSizes.MediaSizes.FirstOrDefault(x => x.Id == printObject.MediaSizeId);
                    if (currentMediaSize != null)
                    {
                        mediaRollName = currentMediaSize.PrinterSpecificId;
                    }
                }

                if (printObject.IsMonochrome && printObject.PrintTask.OverrideMonochromePrinting)
                {
                    printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("smart_speed", true);
                }

                // The roll name is parsed as hexadecimal when it starts with 0x or 0X and as
                // decimal otherwise, so "0x1A" and "26" both give 26. A name that is not a number
                // in the chosen base makes Convert.ToInt32 throw FormatException.
                if (!string.IsNullOrEmpty(mediaRollName))
                {
                    var numberBase = 10;
                    if (mediaRollName.ToUpperInvariant().StartsWith("0X", StringComparison.OrdinalIgnoreCase))
                    {
                        numberBase = 16;
                    }

                    var restPort = Convert.ToInt32(mediaRollName, numberBase);

                    printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("code_paper_width", restPort);

                    // deck=0 is added only for manual feeder requests, and only when a paper width
                    // code was written.
                    if (printObject.RequestedFeederType == LantavoFeederType.Manual)
                    {
                        printModeSetup += LantavoGraphicsEngineParameterCreator.CreateParameterString("deck", 0);
                    }
                }
            }

            tryInfo = string.Empty;
            // Job owner and title are written last in the plotter group.
            var jobPortion = LantavoGraphicsEngineParameterCreator.CreateParameterString("job_owner", printObject.JobOwner)
                             + LantavoGraphicsEngineParameterCreator.CreateParameterString("job_name", printObject.JobTitle);
            // Roll anchoring maps Left, Center and Right to justification left, middle and right;
            // any other value writes no justification.
            switch (printObject.AnchorRoll)
            {
                case LantavoAnchorRoll.Left:
                    justification = LantavoGraphicsEngineParameterCreator.CreateParameterString("justification", "left");
                    break;
                case LantavoAnchorRoll.Center:
                    justification = LantavoGraphicsEngineParameterCreator.CreateParameterString("justification", "middle");
                    break;
                case LantavoAnchorRoll.Right:
                    justification = LantavoGraphicsEngineParameterCreator.CreateParameterString("justification", "right");
                    break;
                default:
                    justification = string.Empty;
                    break;
            }

            // The output config, color space and extra setup come first, outside any group. One
            // plotter group then holds printer setup, out path, feeder sizes, device options,
            // print mode setup, return info, justification and job fields in that order.
            return drawResolutionString + goToColorSpace + gffSetupEx
                   + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                       "plotter",
                       portBuffer + stringOutPath + makeOutputConfig + tryInfo + plotterFeeder + printModeSetup
                       + printerReturnInfoFileString + justification + jobPortion);
        }

        /// <summary>Gets the print setup input.</summary>
        /// <param name="printTask">The print task.</param>
        /// <returns></returns>
        public static Dictionary<LantavoPrintObject, string> GetPrintSetupInput(LantavoPrintTask printTask)
        {
            // Builds one flattened setup per print object of the task. Print objects are
            // dictionary keys, so an object that equals an earlier key makes Add throw
            // ArgumentException.
            if (printTask == null)
            {
                throw new ArgumentNullException(nameof(printTask));
            }

            var setupByPrintObject = new Dictionary<LantavoPrintObject, string>();

            foreach (var realPo in printTask.PrintObjects)
            {
                // Each print object's pgf file name comes from its core detail; an empty name
                // makes GetGraphicsEngineSetupPrint throw, which stops the whole loop.
                var pgfFileName = realPo.CoreDetail.PgfFileName;
                var setupObject = GetGraphicsEngineSetupPrint(realPo, pgfFileName);
                // A null result becomes an empty string, and newlines are then replaced by spaces,
                // so every key maps to a single-line string.
                if (setupObject == null)
                {
                    setupObject = string.Empty;
                }

                setupObject = setupObject.Replace(Environment.NewLine, " ");
                setupByPrintObject.Add(realPo, setupObject);
            }

            return setupByPrintObject;
        }

        /// <summary>Gets the GraphicsEngine source setup.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="pgfFileName">Name of the pgf file.</param>
        /// <returns></returns>
        public static string GetGraphicsEngineSetupPrint(LantavoPrintObject printObject, string pgfFileName)
        {
            // Requires a print object and a non-empty pgf file name; the name's extension later
            // becomes the reader type.
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            if (string.IsNullOrEmpty(pgfFileName))
            {
                throw new ArgumentException(@"Invalid file name (IsNullOrEmpty).", nameof(pgfFileName));
            }

            // A new rectangle built from AreaRectangle is scaled by the job scaling with its own
            // position as origin, then rotated into panel coordinates by the effective rotation.
            var areaRectangle = new LantavoMillimeterRectangle(printObject.AreaRectangle);
            areaRectangle.Scale(printObject.Scaling, areaRectangle.Position);

            var readArea = printObject.PanelRectangle.RotatePanelRectangle(
                areaRectangle,
                printObject.EffectiveRotation);
            // The additional factors are applied only when above zero, like the scaling setup,
            // which skips zero or negative factors.
            if (printObject.AdditionalScaleFactorX > 0)
            {
                // Position scales together with size: with factor 1.5 an area 100 mm wide at left
                // 10 mm becomes 150 mm wide at left 15 mm.
                readArea.Size.Width = readArea.Size.Width * printObject.AdditionalScaleFactorX;
                readArea.Position.Left = readArea.Position.Left * printObject.AdditionalScaleFactorX;
            }

            if (printObject.AdditionalScaleFactorY > 0)
            {
                readArea.Size.Height = readArea.Size.Height * printObject.AdditionalScaleFactorY;
                readArea.Position.Top = readArea.Position.Top * printObject.AdditionalScaleFactorY;
            }
            // The adjusted area is turned into pixels at the print resolution to cut the dithered
            // file. Fragments then follow in fixed order: mirror, optional technical label, white
            // border.
            var makeInputString = GetGraphicsEngineSetupReadDitheredFile(
                pgfFileName,
                readArea,
                printObject.PrintResolution);

            var rotateString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupMirror(printObject.Mirroring, printObject.EffectiveRotation);
            makeInputString += rotateString;

            // The label is added only when a technical label exists and has at least one field
            // selected; GetGraphicsEngineTechnicalLabel makes the same test itself.
            if (printObject.TechnicalLabel != null && printObject.TechnicalLabel.LabelFields != LantavoTechnicalLabelFields.None)
            {
                makeInputString += GetGraphicsEngineTechnicalLabel(printObject);
            }

            var whiteBorderStuff = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupBorderString(printObject.WhiteBorder, printObject.PrintResolution);
            makeInputString += whiteBorderStuff;

            return makeInputString;
        }

        /// <summary>Creates the GraphicsEngine setup for dithering.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="iccContainer">The ICC container.</param>
        /// <param name="fallbackFont"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">printObject</exception>
        public static string GetGraphicsEngineSetupDither(LantavoPrintObject printObject, LantavoIccContainer iccContainer, string fallbackFont)
        {
            // The result holds one fragment per line in fixed order: file read with optional scan
            // filter, quality setting, scaling, optional demo stamp, calibration, optional CMYK
            // config, stamp and dithering. iccContainer is passed to calibration, which throws
            // when it is null.
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            var gffStringBuilder = new StringBuilder();

            var stringColorMode = string.Empty;
            // A scan-to-file filter chain is turned into a filter string for Grayscale, Color (as
            // Rgb) or Monochrome page color modes; other modes leave it empty. Only the raster
            // read path uses this string.
            if (printObject.ScanToFileFilterChain != null)
            {
                switch (printObject.PageDetail.ColorMode)
                {
                    case LantavoColorMode.Grayscale:
                        stringColorMode = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(
                            printObject.ScanToFileFilterChain,
                            LantavoFilterChainColorSpace.Grayscale);
                        break;
                    case LantavoColorMode.Color:
                        stringColorMode = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(
                            printObject.ScanToFileFilterChain,
                            LantavoFilterChainColorSpace.Rgb);
                        break;
                    case LantavoColorMode.Monochrome:
                        stringColorMode = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFilterChain(
                            printObject.ScanToFileFilterChain,
                            LantavoFilterChainColorSpace.Monochrome);
                        break;
                }
            }

            // The read step gets the filter string and the fallback font; unsupported file types
            // throw here before anything is appended.
            var readFileSetup = GetGraphicsEngineSetupFileRead(printObject, stringColorMode, iccContainer, fallbackFont);

            gffStringBuilder.AppendLine(readFileSetup);

            // EffectivePrintQualitySetting takes priority over PrintQualitySetting; with neither
            // set, no quality line is written.
            if (printObject.EffectivePrintQualitySetting != null)
            {
                gffStringBuilder.AppendLine(
                    LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting(
                        printObject.EffectivePrintQualitySetting));
            }
            else if (printObject.PrintQualitySetting != null)
            {
                gffStringBuilder.AppendLine(
                    LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupPrintQualitySetting(
                        printObject.PrintQualitySetting));
            }

            // never change the location of this line - everything depends on how this set parameter is handled within this method
            gffStringBuilder.AppendLine(GetGraphicsEngineSetupScaling(printObject));

            // The evaluation stamp is sized from the horizontal print dpi and sits after scaling
            // and before calibration.
            if (printObject.UseSpecialDemoStamp)
            {
                gffStringBuilder.AppendLine(
                    LantavoGraphicsEngineParameterConverter.GetEvaluationStampGraphicsEngineSetup(
                        printObject.PrintResolution.HorizontalDpi));
            }

            // Calibration writes a flt group only for Color jobs managed in Rgb with an output
            // profile; otherwise it may be an empty line. A missing profile file throws
            // FileNotFoundException from here.
            gffStringBuilder.AppendLine(GetGraphicsEngineSetupCalibration(printObject, iccContainer));

            // For non-color jobs whose stamp text font colors are not all the same, a 32-bit
            // single-plane CMYK config is written just before the stamp setup.
            if (printObject.PrintQualitySetting != null && printObject.PrintQualitySetting.ColorMode != LantavoColorMode.Color)
            {
                if (printObject.Stamp != null && !printObject.Stamp.TextFontColor.IsAllTheSame)
                {
                    gffStringBuilder.AppendLine("/config=(/bits=32 /planes=1 /color_space=cmyk)");
                }
            }

            gffStringBuilder.AppendLine(GetGraphicsEngineSetupStamping(printObject));

            // The dithering config comes last and is taken from the print object's media print
            // mode path, which must not be null.
            gffStringBuilder.AppendLine(GetDitheringGraphicsEngineSetup(printObject.MediaPrintModeVersionPath));

            return gffStringBuilder.ToString();
        }

        /// <summary>Gets the graphics engine setup file read.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="filteringBeforeIcc">The filtering.</param>
        /// <param name="iccContainer">The ICC container.</param>
        /// <param name="fallbackFont"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">printObject</exception>
        private static string GetGraphicsEngineSetupFileRead(
            LantavoPrintObject printObject,
            string filteringBeforeIcc,
            LantavoIccContainer iccContainer,
            string fallbackFont)
        {
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            string readFileSetup;
            // Each file type maps to its own read builder followed by a rotate step. BMP, TIFF,
            // DWF, PS and PDF rotate by the effective rotation; PLT passes the effective rotation
            // into its read string and appends Rotate0. Any other type throws ArgumentException.
            switch (printObject.FileType)
            {
                case LantavoFileType.Bmp:
                case LantavoFileType.Tiff:
                    readFileSetup = GetGraphicsEngineSetupFileReadRaster(printObject, filteringBeforeIcc, iccContainer);
                    readFileSetup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(printObject.EffectiveRotation);
                    break;
                case LantavoFileType.Dwf:
                    readFileSetup = GetGraphicsEngineSetupFileReadDwf(printObject, iccContainer);
                    readFileSetup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(printObject.EffectiveRotation);
                    break;
                case LantavoFileType.Ps:
                case LantavoFileType.Pdf:
                    readFileSetup = GetGraphicsEngineSetupFileReadPostscript(printObject, iccContainer, false, fallbackFont);
                    readFileSetup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(printObject.EffectiveRotation);
                    break;
                case LantavoFileType.Plt:
                    readFileSetup = GetGraphicsEngineSetupFileReadHpgl(printObject, iccContainer);
                    readFileSetup += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupRotate(LantavoRotation.Rotate0);
                    break;
                default:
                    throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Filetype {0} not supported", printObject.FileType), nameof(printObject));
            }

            return readFileSetup;
        }

        private static string GetGraphicsEngineSetupFileReadHpgl(LantavoPrintObject printObject, LantavoIccContainer iccContainer)
        {
            // The HPGL read string gets the render resolution, HPGL settings, area, rotation and
            // the minimum line width, grayscale and dithered line width values.
            var graphicsEngineStringFileReadHpglString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadHpglString(
                printObject.CoreDetail.LocalFileName,
                printObject.PageDetail.PageIndex,
                printObject.PrintQualitySetting.ColorMode,
                printObject.GetEffectiveRenderResolution(),
                printObject.HpglSetting,
                printObject.AreaRectangle,
                printObject.EffectiveRotation,
                printObject.HpglMinimumLineWidth,
                printObject.HpglMinimumGrayscale,
                printObject.HpglMinimumDitheredLineWidth,
                printObject.IsInkedArea);
            // ICC filtering is appended only for Color jobs; Grayscale or Monochrome read strings
            // are returned as built.
            if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Color)
            {
                graphicsEngineStringFileReadHpglString = graphicsEngineStringFileReadHpglString + GetIccFilteringIfNeeded(iccContainer)
                                                         + Environment.NewLine;
            }

            return graphicsEngineStringFileReadHpglString;
        }

        private static string GetGraphicsEngineSetupFileReadPostscript(
            LantavoPrintObject printObject,
            LantavoIccContainer iccContainer,
            bool separateMultipagePsOnly,
            string fallbackFont)
        {
            // PrintQualitySetting must be non-null here; its color mode decides the ICC and
            // black-and-white steps.
            var readSetting = printObject.PrintQualitySetting;

            var additionalParameterForPsImport = string.Empty;
            // A cached scan pass sets get_sizes=N and points the import at the cache value.
            if (!string.IsNullOrEmpty(printObject.PageDetail.ScanPassCache))
            {
                additionalParameterForPsImport = LantavoGraphicsEngineParameterCreator.CreateParameterString("get_sizes", "N");
                additionalParameterForPsImport += LantavoGraphicsEngineParameterCreator.CreateParameterString(
                    "scan_pass_cache",
                    printObject.PageDetail.ScanPassCache);
            }

            // only apply ICC for color printing!
            if (readSetting.ColorMode == LantavoColorMode.Color)
            {
                additionalParameterForPsImport += LantavoGraphicsEngineParameterConverter.GetIccParameterForPostscript(iccContainer);
            }

            // The effective render resolution feeds both the extra import parameters and the read
            // or split string, so both use the same dpi.
            var resolution = printObject.GetEffectiveRenderResolution();
            additionalParameterForPsImport += LantavoGraphicsEngineParameterConverter.GetAdditionalParameterForPostscriptImport(
                readSetting.ColorMode,
                printObject.PsSetting,
                resolution,
                fallbackFont);


            string makeRead;
            // Separation mode writes pages to a new pgf file in the temp directory, and a fresh
            // GUID gives each call its own file name; normal mode reads one page by PageIndex.
            if (separateMultipagePsOnly)
            {
                var tempPostscriptFilename = string.Format(CultureInfo.InvariantCulture, "$ps_{0}.pgf", Guid.NewGuid());
                makeRead = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileSeparatePostscriptMultipageString(
                    printObject.CoreDetail.LocalFileName,
                    Path.Combine(LantavoNewTools.GetTempPath(), tempPostscriptFilename),
                    printObject.PrintQualitySetting.ColorMode,
                    printObject.PrintQualitySetting.ColorManagementColorSpace,
                    resolution,
                    printObject.AreaRectangle,
                    additionalParameterForPsImport);
            }
            else
            {
                makeRead = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadPostscriptString(
                    printObject.CoreDetail.LocalFileName,
                    printObject.PageDetail.PageIndex,
                    printObject.PrintQualitySetting.ColorMode,
                    printObject.PrintQualitySetting.ColorManagementColorSpace,
                    resolution,
                    printObject.AreaRectangle,
                    additionalParameterForPsImport);
                // Black-and-white enhancement for Monochrome is only added on the single-page
                // path, not when separating.
                if (readSetting.ColorMode == LantavoColorMode.Monochrome)
                {
                    makeRead += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupEnhanceBlackWhiteString(printObject.PsSetting, printObject.Scaling);
                }
            }

            return makeRead;
        }

        private static string GetGraphicsEngineSetupFileReadDwf(LantavoPrintObject printObject, LantavoIccContainer iccContainer)
        {
            // The DWF read treats Monochrome as Grayscale. The ICC check below still tests the
            // original color mode, so only Color jobs get ICC filtering.
            var colorMode = printObject.PrintQualitySetting.ColorMode;
            if (colorMode == LantavoColorMode.Monochrome)
            {
                colorMode = LantavoColorMode.Grayscale;
            }

            var setupString = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadDwfString(printObject.CoreDetail.LocalFileName, printObject.PageDetail.PageIndex, colorMode, printObject.PrintQualitySetting.ColorManagementColorSpace, printObject.GetEffectiveRenderResolution(), printObject.DwfMinimumLineWeight, printObject.AreaRectangle);

            if (printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Color)
            {
                setupString = setupString + GetIccFilteringIfNeeded(iccContainer) + Environment.NewLine;
            }

            return setupString;
        }

        /// <summary>Gets the raster graphics engine setup file read.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="filteringBeforeIcc">The filtering.</param>
        /// <param name="iccContainer">The ICC container.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">
        /// Invalid setting
        /// or
        /// printObject
        /// or
        /// No raster page details
        /// </exception>
        private static string GetGraphicsEngineSetupFileReadRaster(LantavoPrintObject printObject, string filteringBeforeIcc, LantavoIccContainer iccContainer)
        {
            string rds;

            // Only raster page details are accepted; any other page detail type throws
            // ArgumentException.
            if (printObject.PageDetail is LantavoRasterPageDetail rasterPageDetail)
            {
                // Side effect: assigns the container's extracted profile name to the print object,
                // or null when iccContainer is null, and the read string then refers to that name.
                printObject.ExtractedIccProfileFileName = iccContainer?.ExtractedIccProfileFileName;

                // resolution and other properties of the source document are already part of the frstio result (pgf)
                rds = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupFileReadRasterString(
                    printObject.CoreDetail.LocalFileName,
                    printObject.PageIndex,
                    printObject.ImageDataFormat,
                    rasterPageDetail.Resolution,
                    printObject.AreaRectangle,
                    printObject.ExtractedIccProfileFileName);

                // The scan filter goes right after the read and before any ICC step.
                if (!string.IsNullOrEmpty(filteringBeforeIcc))
                {
                    rds += filteringBeforeIcc + Environment.NewLine;
                }

                // only handle input icc profile for RGB source files
                if (rasterPageDetail.ColorMode == LantavoColorMode.Color)
                {
                    try
                    {
                        // ICC filtering needs an 8-bit color source and a Color print setting. An
                        // ArgumentException raised while building it is rethrown with printObject
                        // as parameter name and the original as inner exception.
                        if (rasterPageDetail.BitsPerSample == 8
                            && printObject.PrintQualitySetting.ColorMode == LantavoColorMode.Color)
                        {
                            rds = rds + GetIccFilteringIfNeeded(iccContainer) + Environment.NewLine;
                        }
                    }
                    catch (ArgumentException e)
                    {
                        throw new ArgumentException("Invalid setting", nameof(printObject), e);
                    }
                }

                // blackwhite using threshold only for sources that were scanned on this device
                if (rasterPageDetail.ResolutionIsGuessed && rasterPageDetail.ColorMode == LantavoColorMode.Monochrome)
                {
                    rds += LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupEnhanceBlackWhiteString(printObject.PsSetting, printObject.Scaling);
                }

                // do we have to overwrite the colors of the source, e.g. grayscale to color
                if (printObject.PrintQualitySetting != null && rasterPageDetail.ColorMode != printObject.PrintQualitySetting.ColorMode)
                {
                    // A grayscale source printed in color, for example, gets a config group with
                    // the bits for the target color mode and color space plus planes=1; matching
                    // modes add nothing.
                    var configNode = LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                         "bits",
                                         LantavoGraphicsEngineParameterConverter.ConvertColorModeToRenderBits(
                                             printObject.PrintQualitySetting.ColorMode,
                                             printObject.PrintQualitySetting.ColorManagementColorSpace)) + " /planes=1";
                    rds = rds + LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config", configNode);
                }

                // fallback for bmps without resolution
                if (rasterPageDetail.Resolution.HorizontalDpi == 0)
                {
                    // Only the horizontal value is tested; a source with zero vertical dpi but
                    // nonzero horizontal dpi gets no fallback.
                    rds = rds + LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config", LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi", DEFAULT_RESOLUTION_VALUE));
                }
            }
            else
            {
                throw new ArgumentException("No raster page details", nameof(printObject));
            }

            return rds;
        }

        /// <summary>Gets the ICC Filter configuration if needed.<br />
        /// If no ICC transformation is needed, you should get an empty string.</summary>
        /// <param name="iccContainer">The ICC container.</param>
        /// <returns></returns>
        private static string GetIccFilteringIfNeeded(LantavoIccContainer iccContainer)
        {
            // Builds an icc group only when the color space is Rgb, or Cmyk with an output profile
            // set. Cmyk without output profile, or None, gives an empty string, and None also
            // writes a trace message. iccContainer is dereferenced without a null check.
            var iccFilteringConfiguration = string.Empty;

            var iccInput = string.Empty;

            // don't do anything if we want to directly print a cmyk job
            if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.Rgb
                || (iccContainer.ColorSpace == LantavoColorManagementColorSpace.Cmyk && !string.IsNullOrEmpty(iccContainer.OutputProfile)))
            {
                var cmykSource = iccContainer.CmykInputIccProfileFileName;
                var rgbSource = iccContainer.RgbInputIccProfileFileName;
                var embeddedIcc = iccContainer.ExtractedIccProfileFileName;

                // When an embedded profile exists and its use is enabled, it is written as an
                // icc_cmyk entry ahead of the configured CMYK input profile, so both entries
                // appear in that order; RGB follows the same pattern.
                if (!string.IsNullOrEmpty(embeddedIcc) && iccContainer.CmykUseEmbeddedProfile)
                {
                    iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", embeddedIcc);
                }

                iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", cmykSource);

                if (!string.IsNullOrEmpty(embeddedIcc) && iccContainer.RgbUseEmbeddedProfile)
                {
                    iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", embeddedIcc);
                }

                iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", rgbSource);
                iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_LAB);
                // Rgb mode writes labu output with the Lab profile as icc_out; Cmyk mode writes
                // cmyk output with the container's output profile.
                if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.Rgb)
                {
                    iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "labu");
                    iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_LAB);
                }
                else
                {
                    iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "cmyk");
                    iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", iccContainer.OutputProfile);
                }

                iccInput += LantavoGraphicsEngineParameterConverter.CreateParameterString("intent", iccContainer.RenderingIntent, false, false);
            }
            else if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.None)
            {
                LantavoTracer.TraceInfo("The CMYK mode was used without color management.");
            }

            // do the ICC filtering, if necessary
            if (!string.IsNullOrEmpty(iccInput))
            {
                iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack);
                iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey);
                iccInput += LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true);

                // so that ge does not crash if a source profile for the cmyk input/output profiles does not exist
                iccInput += "/ignore_missing ";

                iccFilteringConfiguration = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", iccInput);
            }

            return iccFilteringConfiguration;
        }

        /// <summary>Create a dither process setup for the GraphicsEngine.</summary>
        /// <param name="mediaPrintModeVersionPath">The media print mode version path.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">mediaPrintModeVersionPath</exception>
        public static string GetDitheringGraphicsEngineSetup(LantavoMediaPrintModeVersionPath mediaPrintModeVersionPath)
        {
            // Produces up to two config groups: the dither parameters when there are any, then the
            // print mode's dpi_x and dpi_y, which is always written.
            if (mediaPrintModeVersionPath == null)
            {
                throw new ArgumentNullException(nameof(mediaPrintModeVersionPath));
            }

            var ditherNode = string.Empty;
            var ditherParameterString = CreateDitherParameter(mediaPrintModeVersionPath.PrintModeVersion);
            if (!string.IsNullOrEmpty(ditherParameterString))
            {
                ditherNode = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("config", ditherParameterString);
            }

            var stoMap2Resolution = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                        "config",
                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi_x", mediaPrintModeVersionPath.PrintModeVersion.ResolutionX) +
                                        LantavoGraphicsEngineParameterCreator.CreateParameterString("dpi_y", mediaPrintModeVersionPath.PrintModeVersion.ResolutionY));

            return ditherNode + stoMap2Resolution;
        }

        private static string CreateDitherParameter(LantavoPrintModeVersion printModeVersion)
        {
            // A non-blank DitherParameter string on the print mode overrides everything and is
            // only normalized; otherwise the parameters are built from the structured settings.
            if (string.IsNullOrWhiteSpace(printModeVersion.DitherParameter))
            {
                var basicNode = CreateDitherParameterBasic(printModeVersion.BasicParameter);
                var limitedDither = LantavoGraphicsEngineParameterCreator.CreateParameterString(
                    "cmyk_limit",
                    printModeVersion.CmykProcessing.CmykLimit);
                var overlapNode = CreateDitherParameterOverlap(printModeVersion.Overlap);
                var ditheringNode = CreateDitherParameterDither(printModeVersion.Dithering);
                var colorSeparationNode = CreateDitherParameterSeparation(printModeVersion.ColorSeparation);
                // With pattern None only the basic bits, mixing and plane values are used;
                // otherwise cmyk_limit, overlap, dither and separation parts follow, separated by
                // spaces.
                var ditherParameterString = basicNode;
                if (printModeVersion.Dithering.Pattern != LantavoDitheringPattern.None)
                {
                    ditherParameterString = ditherParameterString
                        + " " + limitedDither + " " + overlapNode + " " + ditheringNode + " " + colorSeparationNode;
                }

                return ditherParameterString;
            }

            return LantavoGraphicsEngineParameterCreator.NormalizeString(printModeVersion.DitherParameter);
        }

        private static string CreateDitherParameterSeparation(LantavoPrintModeColorSeparation colorSeparation)
        {
            // Writes the separation settings as space-separated parameters: new-mode flag,
            // tertiary widths, exponents, shift starts, start and stop, then per-colorant limits
            // and enlarge values. Cyan, magenta and yellow have both normal and _ex variants,
            // while black has only k_cmyk_limit.
            return LantavoGraphicsEngineParameterCreator.CreateParameterString("cmyk_new", colorSeparation.UseNewSeparationMode)
                    + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "tert_width_cmy27",
                        colorSeparation.Tertiary.Width.Color) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "tert_width_k27",
                        colorSeparation.Tertiary.Width.Black) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "tert_ex",
                        colorSeparation.Tertiary.ExtendedActive) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "shift_start_k_ex",
                        colorSeparation.Tertiary.ShiftStartBlackOnly.Black) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "shift_start_cmy_ex",
                        colorSeparation.Tertiary.ShiftStartBlackOnly.Color) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "shift_start_k",
                        colorSeparation.Tertiary.ShiftStart.Black) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "shift_start_cmy",
                        colorSeparation.Tertiary.ShiftStart.Color) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "tert_exp_black27",
                        colorSeparation.Tertiary.WeightingFunctionExponent.Black) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "tert_exp_color27",
                        colorSeparation.Tertiary.WeightingFunctionExponent.Color) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString("tert_start27", colorSeparation.Tertiary.Start) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString("tert_stop27", colorSeparation.Tertiary.Stop) + " "

                    // new parameters replacing resutrictiondata
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "c_cmyk_limit",
                        colorSeparation.CymkGrayLimit.Cyan) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "m_cmyk_limit",
                        colorSeparation.CymkGrayLimit.Magenta) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "y_cmyk_limit",
                        colorSeparation.CymkGrayLimit.Yellow) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "k_cmyk_limit",
                        colorSeparation.CymkGrayLimit.Black) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "c_cmyk_limit_ex",
                        colorSeparation.Tertiary.CymkGrayLimitBlackOnly.Cyan) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "m_cmyk_limit_ex",
                        colorSeparation.Tertiary.CymkGrayLimitBlackOnly.Magenta) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "y_cmyk_limit_ex",
                        colorSeparation.Tertiary.CymkGrayLimitBlackOnly.Yellow) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "c_cmy_cmyk_enlarge",
                        colorSeparation.CmykColorEnlarge.Cyan) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "m_cmy_cmyk_enlarge",
                        colorSeparation.CmykColorEnlarge.Magenta) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "y_cmy_cmyk_enlarge",
                        colorSeparation.CmykColorEnlarge.Yellow) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "c_cmy_cmyk_enlarge_ex",
                        colorSeparation.Tertiary.CmykBlackEnlarge.Cyan) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "m_cmy_cmyk_enlarge_ex",
                        colorSeparation.Tertiary.CmykBlackEnlarge.Magenta) + " "
                    + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                        "y_cmy_cmyk_enlarge_ex",
                        colorSeparation.Tertiary.CmykBlackEnlarge.Yellow);
        }

        private static string CreateDitherParameterDither(LantavoPrintModeDithering dithering)
        {
            // gamma_fct27 is 0 for Linear, 1 for StepsExponential and 2 for StepsLinear; an
            // unknown function is traced as a warning and keeps 0.
            var gammaIndex = 0;
            switch (dithering.Gamma.Function)
            {
                case LantavoGammaFunction.StepsExponential:
                    gammaIndex = 1;
                    break;
                case LantavoGammaFunction.StepsLinear:
                    gammaIndex = 2;
                    break;
                case LantavoGammaFunction.Linear:
                    gammaIndex = 0;
                    break;
                default:
                    LantavoTracer.TraceWarning("Unknown gamma function {0}", dithering.Gamma.Function);
                    break;
            }

            // Cluster patterns keep the cluster27 file and set index 0 to 7; Rainbow and the
            // user-defined patterns choose their own file with index -1. Any pattern not listed,
            // None included, keeps cluster27 and index 0.
            var userRainbowFilename = "cluster27";
            var patternIndex = 0;

            switch (dithering.Pattern)
            {
                case LantavoDitheringPattern.Cluster60:
                    patternIndex = 0;
                    break;
                case LantavoDitheringPattern.Cluster68:
                    patternIndex = 1;
                    break;
                case LantavoDitheringPattern.Cluster76:
                    patternIndex = 2;
                    break;
                case LantavoDitheringPattern.Cluster84:
                    patternIndex = 3;
                    break;
                case LantavoDitheringPattern.Cluster92:
                    patternIndex = 4;
                    break;
                case LantavoDitheringPattern.Cluster100:
                    patternIndex = 5;
                    break;
                case LantavoDitheringPattern.Cluster108:
                    patternIndex = 6;
                    break;
                case LantavoDitheringPattern.Cluster116:
                    patternIndex = 7;
                    break;
                case LantavoDitheringPattern.Rainbow:
                    patternIndex = -1;
                    userRainbowFilename = "rainbo27";
                    break;
                case LantavoDitheringPattern.Userdefined1:
                    patternIndex = -1;
                    userRainbowFilename = "bayer27";
                    break;
                case LantavoDitheringPattern.Userdefined2:
                    patternIndex = -1;
                    userRainbowFilename = "clu_sto27";
                    break;
                case LantavoDitheringPattern.Userdefined3:
                    patternIndex = -1;
                    userRainbowFilename = "fibo27";
                    break;
                case LantavoDitheringPattern.Useerdefined4:
                    patternIndex = -1;
                    userRainbowFilename = "nasik27";
                    break;
            }

            // The chosen name becomes a relative path with a backslash separator, for example
            // rainbow\bayer27.dat for Userdefined1.
            userRainbowFilename = @"rainbow\" + userRainbowFilename + ".dat";

            var parameterString =
                LantavoGraphicsEngineParameterCreator.CreateParameterString("lpi27", dithering.Lpi)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                    "maxcenter27",
                    dithering.NumberOfMicroClusters)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("k_rainbow_angle27", dithering.RainbowAngle.Black)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("c_rainbow_angle27", dithering.RainbowAngle.Cyan)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("m_rainbow_angle27", dithering.RainbowAngle.Magenta)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("y_rainbow_angle27", dithering.RainbowAngle.Yellow)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                    "cmyk_linearization_in_rainbow27",
                    dithering.CmykLinearizationInRainbow)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("ctl27", dithering.ClusterOnRaster)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("ink_max", dithering.InkMax)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("rainbow27", userRainbowFilename)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma", dithering.Gamma.Value)
                + " "
                + LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma_fct27", gammaIndex);

            // pattern27 is only written for indexes above 0, so Cluster60 (index 0) and the
            // file-based patterns (index -1) write no pattern27.
            if (patternIndex > 0)
            {
                parameterString = parameterString + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("pattern27", patternIndex);
            }

            return parameterString;
        }

        private static string CreateDitherParameterOverlap(LantavoPrintModeOverlapping overlap)
        {
            // Overlap widths in millimetres for black and color, the black-only line border flag,
            // and the method's enum name as text.
            return LantavoGraphicsEngineParameterCreator.CreateParameterString("overlap_size_black_mm", overlap.Black) + " " +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("overlap_size_color_mm", overlap.Color) + " " +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("no_color_in_line_border", overlap.UseOnlyBlackAtLineBorder) + " " +
                    LantavoGraphicsEngineParameterCreator.CreateParameterString("overlap_method", overlap.Method.ToString());
        }

        private static string CreateDitherParameterBasic(LantavoPrintModeBasicSetting basicParameter)
        {
            // Bits per plane come first; /sub follows for subtractive mixing, while any other mode
            // only traces a warning and adds nothing.
            var basicDither = LantavoGraphicsEngineParameterCreator.CreateParameterString("bits", basicParameter.BitsPerPlane);

            if (basicParameter.ColorMixingMode == LantavoColorMixingMode.Substractive)
            {
                basicDither += " /sub";
            }
            else
            {
                LantavoTracer.TraceWarning("Unsupported color mixing mode {0}", basicParameter.ColorMixingMode);
            }

            // Bit mask of the process colorants: black 1, cyan 2, magenta 4, yellow 8. A CMYK
            // print mode gives 15 and a black-only mode gives 1; other colorants in Planes leave
            // the mask unchanged.
            var colorPlanes = 0;
            if (basicParameter.Planes.Contains(LantavoColorantColor.Black))
            {
                colorPlanes |= 1 << 0;
            }

            if (basicParameter.Planes.Contains(LantavoColorantColor.Cyan))
            {
                colorPlanes |= 1 << 1;
            }

            if (basicParameter.Planes.Contains(LantavoColorantColor.Magenta))
            {
                colorPlanes |= 1 << 2;
            }

            if (basicParameter.Planes.Contains(LantavoColorantColor.Yellow))
            {
                colorPlanes |= 1 << 3;
            }

            basicDither = basicDither + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("color_planes", colorPlanes);

            // With 8 bits per plane and all three fluorescent colorants present, the whole basic
            // part is replaced by /bits=24, dropping /sub and color_planes.
            if (basicParameter.BitsPerPlane == 8)
            {
                if (basicParameter.Planes.Contains(LantavoColorantColor.OrangeFluorescent)
                    && basicParameter.Planes.Contains(LantavoColorantColor.GreenFluorescent)
                    && basicParameter.Planes.Contains(LantavoColorantColor.BlueFluorescent))
                {
                    basicDither = "/bits=24";
                }
            }

            return basicDither;
        }

        /// <summary>Gets the graphics engine setup calibration.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="iccSetting">The ICC setting.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// printObject
        /// or
        /// iccSetting
        /// </exception>
        private static string GetGraphicsEngineSetupCalibration(LantavoPrintObject printObject, LantavoIccContainer iccSetting)
        {
            // Both arguments are required; a null container throws even for jobs that never need
            // calibration.
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            if (iccSetting == null)
            {
                throw new ArgumentNullException(nameof(iccSetting));
            }

            var makeConfig = string.Empty;

            var printSetting = printObject.PrintQualitySetting;
            var calibration = iccSetting.OutputProfile;

            // output for color
            if (printSetting.ColorMode == LantavoColorMode.Color && printSetting.ColorManagementColorSpace == LantavoColorManagementColorSpace.Rgb)
            {
                makeConfig = "/color_space=output=rgb";

                // writing in cmyk never has dithering or calibration
                var rasterPageDetail = printObject.PageDetail as LantavoRasterPageDetail;
                // Non-raster pages and 8-bit raster pages qualify; raster pages with other bit
                // depths keep the plain rgb output.
                if (rasterPageDetail == null || rasterPageDetail.BitsPerSample == 8)
                {
                    // Calibration needs a rendering intent other than None and a non-empty output
                    // profile path. The file must exist, otherwise an error is traced and
                    // FileNotFoundException is thrown.
                    if (iccSetting.RenderingIntent != LantavoRenderingIntent.None && !string.IsNullOrEmpty(calibration))
                    {
                        if (File.Exists(calibration))
                        {
                            // white_pure is false only for the absolute colorimetric intent;
                            // achromatic_pure follows KeepBlack.
                            makeConfig = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                "flt",
                                LantavoGraphicsEngineParameterCreator.CreateParameterString("filter", calibration)
                                + LantavoGraphicsEngineParameterConverter.CreateParameterString("intent", iccSetting.RenderingIntent, false, false)
                                + LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccSetting.CompensateGrey)
                                + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                      "opt",
                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("achromatic_pure", iccSetting.KeepBlack)
                                      + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                          "white_pure",
                                          !(iccSetting.RenderingIntent == LantavoRenderingIntent.AbsoluteColometric))));
                        }
                        else
                        {
                            // calibration file is missed.
                            LantavoTracer.TraceError("Requested dithering with non-existing calibration {0}", calibration);
                            throw new FileNotFoundException(LantavoNewToolsPortable.ExceptionFormat("Calibration file missing {0}", calibration), calibration);
                        }
                    }
                }
            }

            return makeConfig;
        }

        /// <summary>Gets the graphics engine setup scaling.</summary>
        /// <param name="printObject">The print object.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">printObject</exception>
        private static string GetGraphicsEngineSetupScaling(LantavoPrintObject printObject)
        {
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            // The scale factor per axis is print dpi over render dpi times the job scaling. For
            // rotations of 90 or 270 degrees, non-square resolutions are swapped first so each
            // axis is compared with the axis it lands on.
            var readResolution = printObject.GetEffectiveRenderResolution();
            var printResolution = printObject.PrintResolution;

            var isRotatedSideways = printObject.EffectiveRotation == LantavoRotation.Rotate90 || printObject.EffectiveRotation == LantavoRotation.Rotate270;

            if (readResolution.AspectRatio != 1)
            {
                if (isRotatedSideways)
                {
                    readResolution = new LantavoResolution(readResolution.VerticalDpi, readResolution.HorizontalDpi);
                }
            }

            if (printResolution.AspectRatio != 1)
            {
                if (isRotatedSideways)
                {
                    printResolution = new LantavoResolution(printResolution.VerticalDpi, printResolution.HorizontalDpi);
                }
            }

            // Print 600 x 600 and render 300 x 300 at scaling 1 give 2 on both axes; an additional
            // X factor of 0.5 then makes scaleX 1.
            var scaleX = printResolution.HorizontalDpi / readResolution.HorizontalDpi * printObject.Scaling;
            var scaleY = printResolution.VerticalDpi / readResolution.VerticalDpi * printObject.Scaling;

            // only use additional scale factor if it is valid. used for fit to media and page and custom scaling
            if (printObject.AdditionalScaleFactorX > 0)
            {
                scaleX = scaleX * printObject.AdditionalScaleFactorX;
            }

            if (printObject.AdditionalScaleFactorY > 0)
            {
                scaleY = scaleY * printObject.AdditionalScaleFactorY;
            }

            // The resolution fragment uses the print resolution after any swap, so a rotated job
            // with unequal dpi reports its axes in rotated order.
            return LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupScaleByFactor(scaleX, scaleY)
                   + LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupResolutionString(
                       new LantavoResolution(printResolution.HorizontalDpi, printResolution.VerticalDpi));
        }

        private static string GetGraphicsEngineSetupStamping(LantavoPrintObject printObject)
        {
            if (printObject == null)
            {
                throw new ArgumentNullException(nameof(printObject));
            }

            var stampingSetup = string.Empty;

            // The stamp setup uses the panel, scaling, rotation and the quality setting's color
            // mode; without a stamp the result is an empty string.
            if (printObject.Stamp != null)
            {
                stampingSetup = LantavoGraphicsEngineParameterConverter.GetGraphicsEngineSetupStamping(
                    printObject.Stamp,
                    printObject.PanelRectangle,
                    printObject.Scaling,
                    printObject.EffectiveRotation,
                    printObject.PrintQualitySetting.ColorMode);
            }

            return stampingSetup;
        }

        private static string GetMonochromeColorantSetup(LantavoColorantColor monochromeColorant)
        {
            // Sends monochrome output to one colorant plane: cyan, magenta and yellow give
            // planes_override 2, 4 and 8, the same bit values used for color_planes. Black and
            // None add nothing; other colorants are traced as errors and add nothing.
            var monochromeColorantSetup = string.Empty;
            switch (monochromeColorant)
            {
                case LantavoColorantColor.Cyan:
                    monochromeColorantSetup = "/planes_override=2";
                    break;
                case LantavoColorantColor.Magenta:
                    monochromeColorantSetup = "/planes_override=4";
                    break;
                case LantavoColorantColor.Yellow:
                    monochromeColorantSetup = "/planes_override=8";
                    break;
                case LantavoColorantColor.None:
                    break;
                case LantavoColorantColor.Black:
                    break;
                default:
                    LantavoTracer.TraceError("Monochrome colorant {0} not supported", monochromeColorant);
                    break;
            }

            return monochromeColorantSetup;
        }

        private static string GetOutPath(LantavoConnectionBase connectionEntry)
        {
            // Folder connections add their folder as a directory parameter; every other type,
            // OpenApi included, adds nothing.
            var returnString = string.Empty;

            if (connectionEntry is LantavoConnectionFolder folderConnection)
            {
                returnString = LantavoGraphicsEngineParameterCreator.CreateParameterString("directory", folderConnection.FolderName);
            }

            if (connectionEntry is LantavoConnectionOpenApi)
            {
                returnString = string.Empty;
            }

            return returnString;
        }

        private static string GetRollSettingForGff(LantavoPrinterInfo printerInfo)
        {
            if (printerInfo == null)
            {
                throw new ArgumentNullException(nameof(printerInfo));
            }

            // Starts with the printer's maximum X and Y in millimetres; installed feeders add
            // their own parameters after it.
            var returnString = LantavoGraphicsEngineParameterCreator.CreateParameterString("max_x_mm", printerInfo.MaximumSize.X)
                               + LantavoGraphicsEngineParameterCreator.CreateParameterString("max_y_mm", printerInfo.MaximumSize.Y);

            // Feeders whose Installed flag is false contribute nothing.
            foreach (var feeder in printerInfo.PrinterStateInfo.Feeders)
            {
                if (feeder.Installed.Installed)
                {
                    // default: as of BaseEdition 8.5 this can be overridden be the configuration
                    var additionalIdentifier = string.Empty;
                    // Without a configured ParameterName the prefix comes from feeder type and
                    // index, for example roll_2 or tray_1; feeder types not listed leave the
                    // prefix empty.
                    if (string.IsNullOrEmpty(feeder.ParameterName))
                    {
                        switch (feeder.Type)
                        {
                            case LantavoFeederType.Roll:
                                additionalIdentifier = "roll_" + feeder.Index.ToString(CultureInfo.InvariantCulture);
                                break;
                            case LantavoFeederType.Tray:
                                if (printerInfo.ActiveConnection is LantavoConnectionOpenApi)
                                {
                                    // tray front and tray should have the same number in OpenApi-Protocol. 
                                    // cut-sheet roll is forbidden by GE. If you select cut-sheet roll is-set to error and that the printer will not be booked, then cut-sheet tray you will notice that the printer is not booked.
                                    // Hence, we use roll to make this printer bookable in GE. It is assigned in the GE as cut-sheet roll 
                                    additionalIdentifier = "roll_" + feeder.Index.ToString(CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // cut-sheet tray
                                    additionalIdentifier = "tray_" + feeder.Index.ToString(CultureInfo.InvariantCulture);
                                }

                                break;
                            case LantavoFeederType.Manual:
                                additionalIdentifier = "tray_manual";
                                break;
                        }
                    }
                    else
                    {
                        additionalIdentifier = feeder.ParameterName;
                    }

                    // Only feeders whose loaded media has a MediaIdBidi with a non-null MediaId
                    // write the block. For prefix roll_2 the names are roll_2_size, roll_2_ysize,
                    // roll_2_medium and roll_2_avail, the last always set to available.
                    if (feeder.LoadedMedia != null && feeder.LoadedMedia.MediaIdBidi != null && feeder.LoadedMedia.MediaIdBidi.MediaId != null)
                    {
                        returnString = returnString
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString(additionalIdentifier + "_size", feeder.LoadedMedia.MediaSize.X)
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString(additionalIdentifier + "_ysize", feeder.LoadedMedia.MediaSize.Y)
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                           additionalIdentifier + "_medium",
                                           feeder.LoadedMedia.MediaIdBidi.MediaId)
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString(additionalIdentifier + "_avail", "available");
                    }
                }
            }

            return returnString;
        }

        /// <summary>Gets the graphics engine technical label.</summary>
        /// <param name="printObject">The print object.</param>
        /// <returns></returns>
        private static string GetGraphicsEngineTechnicalLabel(LantavoPrintObject printObject)
        {
            string technicalLabel;

            // With printer-margin cropping the ng_label form is used, otherwise win_label_border;
            // no label or no selected fields gives an empty string.
            if (printObject.TechnicalLabel != null && printObject.TechnicalLabel.LabelFields != LantavoTechnicalLabelFields.None)
            {
                var technicalLabelText = printObject.GetTechnicalLabelText();
                if (printObject.DoCropOnPrinterMargins)
                {
                    technicalLabel = GetGraphicsEngineTechnicalLabel_NgLabel(printObject, technicalLabelText);
                }
                else
                {
                    technicalLabel = GetGraphicsEngineTechnicalLabel_WinLabelBorder(printObject, technicalLabelText);
                }
            }
            else
            {
                technicalLabel = string.Empty;
            }

            return technicalLabel;
        }

        /// <summary>Gets the graphics engine technical label by using winlabel border.<br />
        /// for 3.2 and lower.</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="technicalLabelText">The technical label.</param>
        /// <returns></returns>
        private static string GetGraphicsEngineTechnicalLabel_WinLabelBorder(LantavoPrintObject printObject, string technicalLabelText)
        {
            // The border side follows the first word of the position. max_width uses the panel
            // width for top and bottom labels and the panel height for left and right ones, in
            // pixels at the horizontal dpi. An unknown position traces an error and uses top with
            // width 0.
            double toPrint = 0;
            string borderString;
            switch (printObject.TechnicalLabel.Position)
            {
                case LantavoLabelPosition.TopRight:
                case LantavoLabelPosition.TopCenter:
                case LantavoLabelPosition.TopLeft:
                    borderString = "top";
                    toPrint = printObject.PanelRectangle.Size.Width;
                    break;
                case LantavoLabelPosition.BottomRight:
                case LantavoLabelPosition.BottomCenter:
                case LantavoLabelPosition.BottomLeft:
                    borderString = "bottom";
                    toPrint = printObject.PanelRectangle.Size.Width;
                    break;
                case LantavoLabelPosition.LeftTop:
                case LantavoLabelPosition.LeftCenter:
                case LantavoLabelPosition.LeftBottom:
                    borderString = "left";
                    toPrint = printObject.PanelRectangle.Size.Height;
                    break;
                case LantavoLabelPosition.RightBottom:
                case LantavoLabelPosition.RightCenter:
                case LantavoLabelPosition.RightTop:
                    borderString = "right";
                    toPrint = printObject.PanelRectangle.Size.Height;
                    break;
                default:
                    LantavoTracer.TraceError("Invalid label position {0}", printObject.TechnicalLabel.Position);
                    borderString = "top";
                    break;
            }

            // scale is one hundredth of the vertical dpi, so 600 dpi gives 6; the label is
            // word-wrapped with max_lines=4.
            var borderTechnicalLabel = LantavoGraphicsEngineParameterCreator.CreateParameterString("text", technicalLabelText)
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("text_border", borderString)
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                           "scale",
                                           printObject.PrintResolution.VerticalDpi * 0.01)
                                       + LantavoGraphicsEngineParameterCreator.CreateParameterString(
                                           "max_width",
                                           toPrint.FromMillimeterToPixel(printObject.PrintResolution.HorizontalDpi))
                                       + "/word_wrap /max_lines=4 /render_size=50 ";
            // TopRight, RightBottom, BottomLeft and LeftBottom align right, the Center positions
            // center, and TopLeft, RightTop, BottomRight and LeftTop align left; an unknown
            // position adds no xalign.
            switch (printObject.TechnicalLabel.Position)
            {
                case LantavoLabelPosition.TopRight:
                case LantavoLabelPosition.RightBottom:
                case LantavoLabelPosition.BottomLeft:
                case LantavoLabelPosition.LeftBottom:
                    borderTechnicalLabel += "/xalign=right";
                    break;
                case LantavoLabelPosition.TopCenter:
                case LantavoLabelPosition.RightCenter:
                case LantavoLabelPosition.BottomCenter:
                case LantavoLabelPosition.LeftCenter:
                    borderTechnicalLabel += "/xalign=center";
                    break;
                case LantavoLabelPosition.TopLeft:
                case LantavoLabelPosition.RightTop:
                case LantavoLabelPosition.BottomRight:
                case LantavoLabelPosition.LeftTop:
                    borderTechnicalLabel += "/xalign=left";
                    break;
            }

            // The parameters are wrapped in a single win_label_border group.
            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("win_label_border", borderTechnicalLabel);
        }

        /// <summary>Gets the graphics engine technical label by using winlabel border.<br />
        /// for 3.2 and lower<br />
        /// use technical label position and border from print object correctly</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="technicalLabelText">The technical label.</param>
        /// <returns></returns>
        private static string GetGraphicsEngineTechnicalLabel_NgLabel(LantavoPrintObject printObject, string technicalLabelText)
        {
            // The label border starts at 0.1 mm on every side and is widened in place by the
            // position helper, which adds the printer border to the labeled side and its two
            // neighbours.
            var labelBorder = new LantavoMillimeterBorderPlain(0.1);
            double anchorLeft;
            double anchorTop;
            double angle;
            GetGraphicsEngineTechnicalLabel_NgLabel_Position(
                printObject,
                out anchorLeft,
                out anchorTop,
                out angle,
                labelBorder);

            // Fixed 3 mm text height with word wrap; rel_placement holds relative anchor values
            // from 0 to 1, and angle the rotation chosen for the side.
            string commaString = LantavoGraphicsEngineParameterCreator.CreateParameterString("text", technicalLabelText)
                                 + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                     "border_mm",
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("l", labelBorder.Left)
                                     + LantavoGraphicsEngineParameterCreator.CreateParameterString("t", labelBorder.Top)
                                     + LantavoGraphicsEngineParameterCreator.CreateParameterString("r", labelBorder.Right)
                                     + LantavoGraphicsEngineParameterCreator.CreateParameterString("b", labelBorder.Bottom))
                                 + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                     "rel_placement",
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("x", anchorLeft)
                                     + LantavoGraphicsEngineParameterCreator.CreateParameterString("y", anchorTop))
                                 + LantavoGraphicsEngineParameterCreator.CreateParameterString("text_height_mm", 3)
                                 + LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", angle)
                                 + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                     "text_opt",
                                     LantavoGraphicsEngineParameterCreator.CreateParameterString("word_wrap", true));

            return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("ng_label", commaString);
        }

        /// <summary>Gets the graphics engine technical label by using ng label border.<br />
        /// description: a: the anchor point (placement) in the page coordinate system<br />
        /// o: the start point of the written text within the label (aligned with the border)<br />
        /// tlb: the labelBorder relatively to the placement position (used to calculate the origin of the rotation)<br />
        /// r: the resulting origin for the label border and for the text itself<br />
        /// +---------------------------------+ ^<br />
        /// | +----------o--------------+ v | |<br />
        /// | | technical label  |   | h<br />
        /// | +----------a-----------------+ tlb |<br />
        /// |                                 | |<br />
        /// |         p a g e                 | |<br />
        /// |             +-------------------+ |<br />
        /// |             |  screen           | |<br />
        /// |             |                   | |<br />
        /// +-------------+-------------------+-v<br />
        /// <-------------------w---------------><---r--->...</summary>
        /// <param name="printObject">The print object.</param>
        /// <param name="anchorLeft">The calculated anchor left position of the technical label/ng label.</param>
        /// <param name="anchorTop">The calculated anchor left position of the technical label/ng label.</param>
        /// <param name="angle">The calculated rotate angle of the technical label/ng label.</param>
        /// <param name="labelBorder">The calculated label border parameters for placement.</param>
        private static void GetGraphicsEngineTechnicalLabel_NgLabel_Position(
            LantavoPrintObject printObject,
            out double anchorLeft,
            out double anchorTop,
            out double angle,
            LantavoMillimeterBorderPlain labelBorder)
        {
            // Angle per side: top 180, bottom 0, left 270, right 90. labelBorder is changed in
            // place on the side holding the label and the two sides next to it, while the opposite
            // side keeps its start value; without a PrinterBorder only angle and anchors are set.
            switch (printObject.TechnicalLabel.Position)
            {
                case LantavoLabelPosition.TopRight:
                    angle = 180.0;
                    anchorLeft = 0; // direction: to left
                    anchorTop = 0; // direction: to top
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    break;

                case LantavoLabelPosition.TopCenter:
                    angle = 180.0;
                    anchorLeft = 0.5; // direction: to left
                    anchorTop = 0; // direction: to top
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    break;

                case LantavoLabelPosition.TopLeft:
                    angle = 180.0;
                    anchorLeft = 1; // direction: to left
                    anchorTop = 0; // direction: to top
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    break;

                // Bottom positions keep anchorTop 1; anchorLeft is 0, 0.5 and 1 for Right, Center
                // and Left.
                case LantavoLabelPosition.BottomRight:
                    angle = 0.0;
                    anchorLeft = 0; // direction: to right
                    anchorTop = 1; // direction: to bottom
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    break;

                case LantavoLabelPosition.BottomCenter:
                    angle = 0.0;
                    anchorLeft = 0.5; // direction: to right
                    anchorTop = 1; // direction: to bottom
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    break;

                case LantavoLabelPosition.BottomLeft:
                    angle = 0.0;
                    anchorLeft = 1; // direction: to right
                    anchorTop = 1; // direction: to bottom
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    break;

                // Left positions keep anchorLeft 0; anchorTop is 0, 0.5 and 1 for Top, Center and
                // Bottom.
                case LantavoLabelPosition.LeftTop:
                    angle = 270.0;
                    anchorLeft = 0; // direction: to top
                    anchorTop = 0; // direction: to left
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                    }

                    break;

                case LantavoLabelPosition.LeftCenter:
                    angle = 270.0;
                    anchorLeft = 0; // direction: to top
                    anchorTop = 0.5; // direction: to left
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                    }

                    break;

                case LantavoLabelPosition.LeftBottom:
                    angle = 270.0;
                    anchorLeft = 0; // direction: to top
                    anchorTop = 1; // direction: to left
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                    }

                    break;

                // Right positions keep anchorLeft 1; anchorTop is 0, 0.5 and 1 for Bottom, Center
                // and Top, the reverse order of the left side.
                case LantavoLabelPosition.RightBottom:
                    angle = 90.0;
                    anchorLeft = 1; // direction: to bottom
                    anchorTop = 0; // direction: to right
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Right += printObject.PrinterBorder.Right;
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                    }

                    break;

                case LantavoLabelPosition.RightCenter:
                    angle = 90.0;
                    anchorLeft = 1; // direction: to bottom
                    anchorTop = 0.5; // direction: to right
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Right += printObject.PrinterBorder.Right;
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                    }

                    break;

                case LantavoLabelPosition.RightTop:
                    angle = 90.0;
                    anchorLeft = 1; // direction: to bottom
                    anchorTop = 1; // direction: to right
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Right += printObject.PrinterBorder.Right;
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Bottom += printObject.PrinterBorder.Bottom;
                    }

                    break;

                // Unknown positions take the TopCenter values and trace an error naming that
                // replacement.
                default:
                    angle = 180.0; // use top center as default
                    anchorLeft = 0.5;
                    anchorTop = 0;
                    if (printObject.PrinterBorder != null)
                    {
                        labelBorder.Top += printObject.PrinterBorder.Top;
                        labelBorder.Left += printObject.PrinterBorder.Left;
                        labelBorder.Right += printObject.PrinterBorder.Right;
                    }

                    LantavoTracer.TraceError(
                        "Invalid label position {0}; use {1} instead",
                        printObject.TechnicalLabel.Position,
                        LantavoLabelPosition.TopCenter);
                    break;
            }
        }

        /// <summary>Gets the GraphicsEngine setup to read and transform pictures or dithered files.</summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="area">The area.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">area
        /// or
        /// resolution</exception>
        /// <exception cref="System.ArgumentException">Invalid file name - fileName</exception>
        private static string GetGraphicsEngineSetupReadDitheredFile(string fileName, LantavoMillimeterRectangle area, LantavoResolution resolution)
        {
            // Requires area, resolution and a file name. The extension without its dot becomes the
            // reader type, so a name without an extension makes Remove throw
            // ArgumentOutOfRangeException.
            if (area == null)
            {
                throw new ArgumentNullException(nameof(area));
            }

            if (resolution == null)
            {
                throw new ArgumentNullException(nameof(resolution));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(@"Invalid file name", nameof(fileName));
            }

            var fileExtension = Path.GetExtension(fileName).Remove(0, 1);
            var graphicsEngineSetupReadDithered = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                                                      "in",
                                                      LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;

            // The pixel area drives both groups: reader cuts a rectangle of that size at its left
            // and top, and skip forces the output to the same len and lin. A 100 x 50 pixel area
            // at 10, 20 gives cut_len 100, cut_lin 50, cut_x 10, cut_y 20.
            var rectPx = area.ToPixelRectangle(resolution);
            return graphicsEngineSetupReadDithered
                   + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                       "reader",
                       LantavoGraphicsEngineParameterCreator.CreateParameterString("type", fileExtension) + "/use_first_index "
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_len", rectPx.Size.Width)
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_lin", rectPx.Size.Height)
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_x", rectPx.Position.Left)
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_y", rectPx.Position.Top))
                   + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
                       "skip",
                       LantavoGraphicsEngineParameterCreator.CreateParameterString("len", rectPx.Size.Width)
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("lin", rectPx.Size.Height)
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("force_len", true)
                       + LantavoGraphicsEngineParameterCreator.CreateParameterString("force_lin", true));
        }
    }
}
