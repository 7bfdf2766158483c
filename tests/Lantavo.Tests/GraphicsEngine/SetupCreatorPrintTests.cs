/*
 * Checks the option strings that LantavoGraphicsEngineSetupCreatorPrint builds for printing,
 * dithering, reading a dithered file, separator sheets and PDF separation by matching expected
 * substrings. Every test except the separator-sheet one starts from the same print object built by
 * CreatePrintObject and changes only the fields it is about. Most of the expected numbers follow
 * from that object's 254×127 mm area, its 300 dpi page and its 600 dpi print mode, as traced
 * below.
 */
namespace Lantavo.Tests.GraphicsEngine
{
    using System;
    using System.IO;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using Xunit;

    public class SetupCreatorPrintTests
    {
        /// <summary>
        /// Builds a 600×600 dpi print mode with four planes and rainbow dithering, a monochrome
        /// quality setting, a 254×127 mm area and an 8-bit, 300 dpi TIFF page; 254 mm is 10 inches
        /// and 127 mm is 5 inches, which gives the round pixel counts the tests expect.
        /// </summary>
        private static LantavoPrintObject CreatePrintObject()
        {
            // MediaId 7 is set on both the path and the print object; the printer test expects it
            // as /medium=7.
            var path = new LantavoMediaPrintModeVersionPath { MediaId = 7 };
            path.PrintModeVersion.ResolutionX = 600;
            path.PrintModeVersion.ResolutionY = 600;
            path.PrintModeVersion.BasicParameter.Planes.AddRange(new[] { LantavoColorantColor.Black, LantavoColorantColor.Cyan, LantavoColorantColor.Magenta, LantavoColorantColor.Yellow });
            path.PrintModeVersion.Dithering.Pattern = LantavoDitheringPattern.Rainbow;
            return new LantavoPrintObject
            {
                MediaId = 7,
                MediaPrintModeVersionPath = path,
                PrintQualitySetting = new LantavoPrintQualitySetting { ColorMode = LantavoColorMode.Monochrome, ColorManagementColorSpace = LantavoColorManagementColorSpace.DeviceRgb },
                PrintResolution = new LantavoResolution(600),
                AreaRectangle = new LantavoMillimeterRectangle(0, 0, 254, 127),
                CoreDetail = new LantavoCoreDetail { LocalFileName = "in.tif" },
                FileType = LantavoFileType.Tiff,
                ImageDataFormat = LantavoImageDataFormat.Tiff,
                PageDetail = new LantavoRasterPageDetail { Resolution = new LantavoResolution(300), ColorMode = LantavoColorMode.Monochrome, BitsPerSample = 8 },
                PsSetting = new LantavoPsSetting(),
                JobOwner = "anna",
                JobTitle = "plan",
            };
        }

        [Fact]
        public void PrinterSetupForAFolderConnectionNamesDirectoryTrayAndLoadedRolls()
        {
            // GffSetup carries a %RESOURCEPATH% placeholder and a trailing newline; the expected
            // string shows the placeholder replaced by Template.ResourcePath ("/res") and no
            // newline before /directory.
            var printer = new LantavoPrinterInfo { ActiveConnection = new LantavoConnectionFolder { FolderName = "/tmp/out" }, GffSetup = "/port=(/file=%RESOURCEPATH%/p.cfg)\n" };
            printer.Template.ResourcePath = "/res";
            printer.MaximumSize.X = 914;
            // Only this roll is marked installed and has loaded media, so only roll_0 entries are
            // expected; the empty tray at index 1 gives no tray_1_size entry even though it is the
            // used feeder.
            var roll = new LantavoFeeder { Index = 0, Type = LantavoFeederType.Roll };
            roll.Installed.Installed = true;
            roll.LoadedMedia.MediaIdBidi.MediaId = "12";
            roll.LoadedMedia.MediaSize.X = 914;
            printer.PrinterStateInfo.Feeders.Add(roll);
            printer.PrinterStateInfo.Feeders.Add(new LantavoFeeder { Index = 1, Type = LantavoFeederType.Tray });
            printer.PrinterStateInfo.ExitTray.Add(new LantavoExitTray { Index = 2 });
            var printObject = CreatePrintObject();
            printObject.UsedFeederIndex = 1;
            printObject.ExitTray = 2;
            printObject.AnchorRoll = LantavoAnchorRoll.Right;

            // The last argument is the copy count and shows up as /try_copies=2; "ret.xml" becomes
            // /return_info_file.
            var setup = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupPrinter(printer, printObject, "ret.xml", string.Empty, 2);

            Assert.StartsWith("/config=(/x_dpi=600 /y_dpi=600 /try_copies=2) " + Environment.NewLine + "/color_space=output=cmyk /plotter=(/port=(/file=/res/p.cfg) /directory=\"/tmp/out\" /max_x_mm=914 ", setup);
            // Traced values: /medium=7 from MediaId, /tray=1 from UsedFeederIndex, /out_tray=2
            // from ExitTray, /justification=right from AnchorRoll.Right, and /roll_0_ysize=0
            // because the loaded media size only has X set.
            Assert.Contains("/roll_0_size=914 /roll_0_ysize=0 /roll_0_medium=12 /roll_0_avail=available /out_tray=2 /medium=7 /tray=1 /return_info_file=ret.xml /justification=right /job_owner=anna /job_name=plan)", setup);
            Assert.DoesNotContain("tray_1_size", setup);
            // With a null return-info file, a null fourth argument and zero copies, the same
            // printer and print object must make the creator throw ArgumentException.
            Assert.Throws<ArgumentException>(() => LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupPrinter(printer, printObject, null, null, 0));
        }

        [Fact]
        public void DitherSetupReadsScalesAndDithersARasterPage()
        {
            var setup = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupDither(CreatePrintObject(), new LantavoIccContainer(), null);

            // The cut covers the whole area at page resolution: 10 in × 300 dpi = 3000 columns and
            // 5 in × 300 dpi = 1500 lines.
            Assert.Contains("/reader=(/type=tif /index=0 /cut_x=0 /cut_y=0 /cut_len=3000 /cut_lin=1500 /ignore_unpack_errors=Y)", setup);
            Assert.Contains("/rotate=(/angle=0)", setup);
            // Monochrome color mode gives one bit and one plane, although the print mode lists
            // four planes.
            Assert.Contains("/config=(/bits=1 /planes=1)", setup);
            // The factor 2 is 600 print dpi divided by 300 page dpi, in both directions.
            Assert.Contains("/scale=(/x_factor=2 /y_factor=2 /scale_method=median)", setup);
            Assert.Contains("/rainbow27=rainbow\\rainbo27.dat ", setup);
            Assert.Contains("/config=(/dpi_x=600 /dpi_y=600)", setup);
        }

        [Fact]
        public void APrintWithoutAFurtherScaleReadsTheWholeAreaOfItsDitheredFile()
        {
            var printObject = CreatePrintObject();
            // With Scaling 1 and a panel equal to the area, the dithered file is read whole at
            // print resolution: 10 in × 600 = 6000 columns and 5 in × 600 = 3000 lines.
            printObject.Scaling = 1;
            printObject.PanelRectangle = new LantavoMillimeterRectangle(0, 0, 254, 127);

            var setup = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupPrint(printObject, "in.pgf");

            Assert.Contains("/cut_len=6000 /cut_lin=3000 /cut_x=0 /cut_y=0", setup);
        }

        [Fact]
        public void DitherWithAMissingCalibrationNamesTheFile()
        {
            var printObject = CreatePrintObject();
            // Color mode together with an output profile makes the dither setup need the
            // calibration file; the path does not exist, so the test expects the path in both the
            // message and FileName.
            printObject.PrintQualitySetting.ColorMode = LantavoColorMode.Color;
            var icc = new LantavoIccContainer { OutputProfile = "/nowhere/cal.icc", RenderingIntent = LantavoRenderingIntent.Relative };

            var error = Assert.Throws<FileNotFoundException>(() => LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupDither(printObject, icc, null));

            Assert.Equal("Calibration file missing /nowhere/cal.icc", error.Message);
            Assert.Equal("/nowhere/cal.icc", error.FileName);
        }

        [Fact]
        public void SeparatorSheetWritesTheTextOnADummyPageTurnedSideways()
        {
            // The two text lines are joined by Environment.NewLine, and the expected /text shows
            // that separator turned into "\a". A text of only whitespace must throw
            // ArgumentException.
            var setup = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupSeparatorSheet("Job 1" + Environment.NewLine + "anna", new LantavoResolution(100), 297);

            Assert.StartsWith("/in_dummy=(/bits=1  /lin=1  /len=1012)", setup);
            Assert.Contains("/line_break=7  /text=\"Job 1\aanna\")", setup);
            Assert.Contains("/rotate=(/angle=90)", setup);
            Assert.Contains("/border=(/t=79 /l=79 /r=79 /b=79)", setup);
            Assert.Throws<ArgumentException>(() => LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEngineSetupSeparatorSheet(" ", new LantavoResolution(100), 297));
        }

        [Fact]
        public void PostscriptSeparationWritesEveryPageToAPrototype()
        {
            var printObject = CreatePrintObject();
            // PDF input in color mode makes the setup start with a /gs reader on the local file,
            // 24 bits and all pages, writing each page to a prototype name under the system temp
            // path.
            printObject.FileType = LantavoFileType.Pdf;
            printObject.CoreDetail.LocalFileName = "in.pdf";
            printObject.PrintQualitySetting.ColorMode = LantavoColorMode.Color;
            printObject.PageDetail = new LantavoPdfPageDetail();

            var setup = LantavoGraphicsEngineSetupCreatorPrint.GetGraphicsEnginePostscriptSeparation(printObject, new LantavoIccContainer { ColorSpace = LantavoColorManagementColorSpace.DeviceRgb }, null);

            Assert.StartsWith("/gs=(/in=in.pdf /bits=24 /pages=all /f_page_finished_stdcall={0} /n_out_prototype=\"" + Path.GetTempPath(), setup);
            // The ICC container holds only a color space, so ICC handling is expected to be off
            // (/do_icc=N).
            Assert.Contains("/x_dpi=600 /y_dpi=600  /rip=Y /do_icc=N /apply_transparency=N", setup);
        }
    }
}
