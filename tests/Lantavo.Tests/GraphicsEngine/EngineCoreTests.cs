/*
 * Runs the graphics engine core that LantavoGraphicsEngineFactory creates, end to end, on files
 * written into a fresh temporary folder. It covers size detection, previews, histograms, dithering
 * and printing to a folder connection, PDF page splitting, separator sheets, scanning with
 * post-processing, and preview tiles. The constructor creates the folder and the core, and Dispose
 * releases the core before deleting the folder; xUnit builds a new instance per test, so each test
 * gets its own. Most tests start from CreateImage, whose red and white parts let sizes, pixel
 * counts and colours be worked out by hand, and CreatePrintObject wraps a file in a print object
 * with one print task.
 */
namespace Lantavo.Tests.GraphicsEngine
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The engine core as the worker joins it: created by the factory, running over the engine stand-in.
    /// </summary>
    public sealed class EngineCoreTests : IDisposable
    {
        /// <summary>
        /// A GUID without hyphens makes the folder name unique per instance.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lantavo-core-" + Guid.NewGuid().ToString("N"));
        private readonly ILantavoGraphicsEngineCore _core;

        public EngineCoreTests()
        {
            Directory.CreateDirectory(_folder);
            // The same folder is passed as each of the factory's three paths.
            _core = new LantavoGraphicsEngineFactory(_folder, _folder, _folder, false).CreateGraphicsEngineCoreInstance();
        }

        public void Dispose()
        {
            // The core is disposed before the recursive delete of the folder it works in.
            _core.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>A 200 x 100 pixel image at 100 dpi: the left 50 columns red, the rest white.</summary>
        internal static string CreateImage(string folder)
        {
            // The name is always the same, so a second call in one folder overwrites the first
            // image.
            string fileName = Path.Combine(folder, "in.png");
            using (var bitmap = new Bitmap(200, 100, PixelFormat.Format24bppRgb))
            {
                // At 100 dpi the 200 x 100 pixels are 2 x 1 inch, 50.8 x 25.4 mm.
                bitmap.SetResolution(100, 100);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    // Red covers columns 0 to 49 in all 100 rows: 5000 red pixels against 15000
                    // white.
                    graphics.FillRectangle(Brushes.Red, 0, 0, 50, 100);
                }

                bitmap.Save(fileName, ImageFormat.Png);
            }

            return fileName;
        }

        private static string CreatePdf(string folder)
        {
            // Two pages: A4 portrait and 420 x 297 mm landscape (in points), the second giving its own media box.
            string fileName = Path.Combine(folder, "in.pdf");
            // Page 3 takes the 595.28 x 841.89 point box from its parent, which at 72 points per
            // inch is 210 x 297 mm; page 4 gives 1190.55 points, 420 mm, as its width.
            string text = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
                          "2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 595.28 841.89] >> endobj\n" +
                          "3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n" +
                          "4 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 1190.55 841.89] >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n";
            File.WriteAllText(fileName, text, Encoding.ASCII);
            return fileName;
        }

        private LantavoFileDetail Detect(string fileName, List<LantavoPageDetail> pages)
        {
            var parameter = new LantavoGffCommandParameterSizeDetect((LantavoGffCommandPriority)(-1), fileName, true, true, null, null, null, null);
            LantavoFileDetail finished = null;
            // No initial-detail callback is passed; the finished callback must receive the same
            // object GetFileDetail returns, and the page callback adds one detail per page.
            var detail = _core.GetFileDetail(parameter, null, (s, e) => finished = e.FileDetail, (s, e) => pages.Add(e.PageDetail));
            Assert.Same(detail, finished);
            return detail;
        }

        [Fact]
        public void SizeDetectionReadsARasterFile()
        {
            var pages = new List<LantavoPageDetail>();
            var detail = Detect(CreateImage(_folder), pages);

            Assert.Equal(LantavoFileType.Image, detail.FileType);
            Assert.Equal(LantavoImageDataFormat.Png, detail.ImageDataFormat);
            var page = Assert.IsType<LantavoRasterPageDetail>(Assert.Single(pages));
            Assert.Equal(200, page.SizePixel.Width);
            Assert.Equal(100, page.SizePixel.Height);
            Assert.Equal(LantavoColorMode.Color, page.ColorMode);
            // 200 pixels at the read 100 dpi give 200 * 25.4 / 100 = 50.8 mm, compared to three
            // decimals.
            Assert.Equal(200 * 25.4 / page.Resolution.HorizontalDpi, page.Size.Width, 3);
        }

        [Fact]
        public void SizeDetectionReadsThePagesOfAPdf()
        {
            var pages = new List<LantavoPageDetail>();
            var detail = Detect(CreatePdf(_folder), pages);

            Assert.Equal(LantavoFileType.Pdf, detail.FileType);
            Assert.Equal(2, detail.TotalNumberOfPages);
            // Widths are rounded to whole millimetres before comparing, so the point values from
            // the PDF need not convert exactly.
            Assert.Equal(new[] { 210.0, 420.0 }, pages.Select(p => Math.Round(p.Size.Width)));
            Assert.All(pages, p => Assert.Equal(297, Math.Round(p.Size.Height)));
        }

        [Fact]
        public void SizeDetectionOfAnUnreadableFileGivesAnInvalidDetail()
        {
            string fileName = Path.Combine(_folder, "in.txt");
            File.WriteAllText(fileName, "no image");
            LantavoFileDetail initial = null;
            var parameter = new LantavoGffCommandParameterSizeDetect((LantavoGffCommandPriority)(-1), fileName, true, true, null, null, null, null);

            // Only the initial callback is passed; for an unreadable file it gets the same invalid
            // detail that is returned.
            var detail = _core.GetFileDetail(parameter, (s, e) => initial = e.FileDetail, null, null);

            Assert.Equal(LantavoFileType.Invalid, detail.FileType);
            Assert.Same(detail, initial);
        }

        [Fact]
        public void PreviewIsWrittenAtTheLargestSizeThatFits()
        {
            string output = Path.Combine(_folder, "preview.png");
            var progress = new List<double>();
            // A 50 x 50 box for the 200 x 100 image: scaling by 0.25 keeps the 2:1 shape and gives
            // 50 x 25.
            var parameter = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.Low, CreateImage(_folder), LantavoFileType.Image, LantavoImageDataFormat.Png, 0,
                                                                  new LantavoMillimeterRectangle(), null, 50, 50, output, new LantavoResolution(100), null);

            _core.CreatePreviewByFile(parameter, (s, e) => progress.Add(e.Progress));

            using (var preview = Image.FromFile(output))
            {
                Assert.Equal(new Size(50, 25), preview.Size);
            }

            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void HistogramCountsTheChannelsOfThePage()
        {
            var parameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Low, CreateImage(_folder), LantavoFileType.Image, LantavoImageDataFormat.Png, 0,
                                                                    new LantavoMillimeterRectangle(), null, new LantavoResolution(100), LantavoColorManagementColorSpace.Rgb, null, null);

            var histogram = Assert.IsType<LantavoHistogramRgb>(_core.CreateHistogram(parameter, null));

            // White and red pixels both have red 255, 15000 + 5000 = 20000; green 0 counts only
            // the 5000 red pixels, blue 255 only the 15000 white ones.
            Assert.Equal(20000, histogram.RedChannel.HistogramData[255]);
            Assert.Equal(5000, histogram.GreenChannel.HistogramData[0]);
            Assert.Equal(15000, histogram.BlueChannel.HistogramData[255]);
        }

        [Fact]
        public void HistogramOfACutRectangleCountsOnlyIt()
        {
            // The right half (10 mm from the left at 100 dpi is column 39) holds no red.
            var parameter = new LantavoGffCommandParameterHistogram(LantavoGffCommandPriority.Low, CreateImage(_folder), LantavoFileType.Image, LantavoImageDataFormat.Png, 0,
                                                                    new LantavoMillimeterRectangle(25.4, 0, 25.4, 25.4), null, new LantavoResolution(100), LantavoColorManagementColorSpace.Rgb, null, null);

            var histogram = (LantavoHistogramRgb)_core.CreateHistogram(parameter, null);

            Assert.Equal(10000, histogram.GreenChannel.HistogramData[255]);
            Assert.Equal(0, histogram.GreenChannel.HistogramData[0]);
        }

        [Fact]
        public void FactoryFailsForAMissingEngine()
        {
            // The first path points into a folder that was never created.
            var factory = new LantavoGraphicsEngineFactory(Path.Combine(_folder, "missing"), _folder, string.Empty, false);

            // Building the factory does not throw; creating the core from it does.
            Assert.Throws<LantavoGffCallFailedException>(() => factory.CreateGraphicsEngineCoreInstance());
        }

        internal static LantavoPrintObject CreatePrintObject(string inputFile, string pgfFile)
        {
            var path = new LantavoMediaPrintModeVersionPath { MediaId = 7 };
            // One Black plane and the Monochrome colour mode set below make the dithered output
            // pure black and white, as the print test checks.
            path.PrintModeVersion.ResolutionX = 200;
            path.PrintModeVersion.ResolutionY = 200;
            path.PrintModeVersion.BasicParameter.Planes.Add(LantavoColorantColor.Black);
            // Area and panel are 50.8 x 25.4 mm, 2 x 1 inch, which at the 200 dpi print resolution
            // makes 400 x 200 pixels; the page detail keeps the source's 100 dpi.
            var printObject = new LantavoPrintObject
            {
                Id = 41,
                AdditionalScaleFactorX = 1,
                AdditionalScaleFactorY = 1,
                MediaId = 7,
                MediaPrintModeVersionPath = path,
                PrintQualitySetting = new LantavoPrintQualitySetting { ColorMode = LantavoColorMode.Monochrome, ColorManagementColorSpace = LantavoColorManagementColorSpace.DeviceRgb },
                PrintResolution = new LantavoResolution(200),
                AreaRectangle = new LantavoMillimeterRectangle(0, 0, 50.8, 25.4),
                PanelRectangle = new LantavoMillimeterRectangle(0, 0, 50.8, 25.4),
                CoreDetail = new LantavoCoreDetail { LocalFileName = inputFile, PgfFileName = pgfFile },
                FileType = LantavoFileType.Image,
                ImageDataFormat = LantavoImageDataFormat.Png,
                PageDetail = new LantavoRasterPageDetail { Resolution = new LantavoResolution(100), ColorMode = LantavoColorMode.Color, BitsPerSample = 8 },
                PsSetting = new LantavoPsSetting(),
                JobOwner = "anna",
                JobTitle = "plan",
            };
            // The task lists the object and the object points back to the task; the print and
            // separator calls are given the task.
            printObject.PrintTask = new LantavoPrintTask();
            printObject.PrintTask.PrintObjects.Add(printObject);
            return printObject;
        }

        [Fact]
        public void DitheredPrintObjectIsPrintedIntoTheFolderOfItsPrinter()
        {
            string pgf = Path.Combine(_folder, "po.pgf");
            var printObject = CreatePrintObject(CreateImage(_folder), pgf);
            // Dithering runs first, with the same pgf path the print object's core detail names.
            _core.DoDithering(new LantavoGffCommandParameterDither(LantavoGffCommandPriority.Low, printObject, pgf, new LantavoIccContainer(), null, null, null), null);
            string outFolder = Path.Combine(_folder, "printer");
            Directory.CreateDirectory(outFolder);
            // The printer writes into outFolder through a folder connection, where the test then
            // expects exactly one file.
            var printer = new LantavoPrinterInfo { ActiveConnection = new LantavoConnectionFolder { FolderName = outFolder }, GffSetup = "/port=(/file=%RESOURCEPATH%/p.cfg)" };
            var costs = new List<long>();

            // The cost callback collects print object ids, and must be called once with 41.
            _core.RunGraphicsEnginePrint(new LantavoGffCommandParameterPrint((LantavoGffCommandPriority)(-1), printer, printObject.PrintTask, true, string.Empty, null, null, null), (s, e) => costs.Add(e.PrintObjectId), null);

            string printed = Assert.Single(Directory.GetFiles(outFolder));
            using (var sheet = new Bitmap(printed))
            {
                // 2 x 1 inch at 200 dpi, dithered to black and white: the red stripe is half black.
                Assert.Equal(new Size(400, 200), sheet.Size);
                // The top-left 8 x 8 pixels lie inside the red stripe, columns 0 to 99 at 200 dpi.
                var stripe = Enumerable.Range(0, 8).SelectMany(x => Enumerable.Range(0, 8).Select(y => sheet.GetPixel(x, y))).ToList();
                Assert.All(stripe, c => Assert.True(c.R == c.G && (c.R == 0 || c.R == 255)));
                Assert.Contains(stripe, c => c.R == 0);
                // At x 300, in the white part, row 100 is white while the last row, 199, is black.
                Assert.Equal(Color.White.ToArgb(), sheet.GetPixel(300, 100).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), sheet.GetPixel(300, 199).ToArgb());
            }

            Assert.Equal(new long[] { 41 }, costs);
        }

        [Fact]
        public void PdfIsSplitIntoPageFilesThroughThePageCallback()
        {
            var printObject = CreatePrintObject(CreatePdf(_folder), null);
            // FileType and PageDetail are switched to PDF after CreatePrintObject set them for an
            // image.
            printObject.FileType = LantavoFileType.Pdf;
            printObject.PageDetail = new LantavoPdfPageDetail();
            var pages = new List<LantavoMultipagePsEventArgs>();
            var parameter = new LantavoGffCommandParameterMultipagePsSeparation((LantavoGffCommandPriority)(-1), printObject, new LantavoIccContainer(), null, null);

            // Each page arrives through the last callback with its index and the path of its page
            // file.
            _core.RunGraphicsEngineCallMultipagePs(printObject, parameter.IccSetting, parameter, null, (s, e) => pages.Add(e));

            Assert.Equal(new[] { 0, 1 }, pages.Select(p => p.PageIndex));
            // 420 mm / 25.4 * 200 = 3307.1 and 297 mm gives 2338.6, which come back as 3307 x 2339
            // pixels.
            using (var second = Image.FromFile(pages[1].PageFilePath))
            {
                // 420 x 297 mm at 200 dpi.
                Assert.Equal(new Size(3307, 2339), second.Size);
            }

            // The page files are deleted explicitly once their sizes have been read.
            pages.ForEach(p => File.Delete(p.PageFilePath));
        }

        [Fact]
        public void SeparatorSheetIsPrintedSidewaysWithItsBorder()
        {
            var printObject = CreatePrintObject(CreateImage(_folder), null);
            var printer = new LantavoPrinterInfo { ActiveConnection = new LantavoConnectionFolder { FolderName = _folder }, GffSetup = "/port=(/file=p.cfg)" };

            _core.RunGraphicsEngineSeparatorSheet(new LantavoGffCommandParameterSeparatorSheet((LantavoGffCommandPriority)(-1), printer, printObject.PrintTask, "Job 1" + Environment.NewLine + "anna", 140, string.Empty, null, null), null);

            // 100 mm at 200 dpi is 787 pixels and 20 mm is 157, so the height is 787 + 2 * 157 =
            // 1101.
            using (var sheet = new Bitmap(Assert.Single(Directory.GetFiles(_folder, "*.tif"))))
            {
                // 100 mm of text line turned by 270 degrees, within a 20 mm (157 pixel) border.
                Assert.Equal(787 + 2 * 157, sheet.Height);
                Assert.True(sheet.Width > 2 * 157);
                // The point (100, 100) lies inside the 157-pixel border, so it is white.
                Assert.Equal(Color.White.ToArgb(), sheet.GetPixel(100, 100).ToArgb());
            }
        }

        [Fact]
        public void ScannedSheetIsProcessedIntoItsOutputFormatTurnedAndAtItsResolution()
        {
            var scanner = new LantavoScannerInfo { ScannerIndex = 0, ColorDepth = 24 };
            scanner.MaximumSize.X = 1000;
            _core.RunInitScanner(scanner);
            // The scan reads the image CreateImage writes, at 100 dpi.
            _core.RunUpdateScanner(scanner, "/scan_source=\"" + CreateImage(_folder) + "\" /scan_dpi=100");
            string scanned = Path.Combine(_folder, "scan.pgf");
            LantavoGraphicsDataFormat format = null;
            _core.RunGraphicsEngineScan(new LantavoGffCommandParameterScan((LantavoGffCommandPriority)(-1), null, scanner, scanned, null, null, null, null, true, false), null, null, (s, e) => format = e.DataFormat);
            // 200 pixels at 3 bytes for 24-bit colour make 600 bytes per line.
            Assert.Equal(600, format.BytesPerLine);

            var jobFile = new LantavoJobFile { JobItem = new LantavoJobItem(), FileDetail = new LantavoFileDetail { FilePoolFileName = scanned } };
            // The page detail gives the scanned file's size, 50.8 x 25.4 mm at 100 dpi, and the
            // single area covers all of it.
            jobFile.FileDetail.PageDetails.Add(new LantavoRasterPageDetail { Resolution = new LantavoResolution(100), Size = new LantavoMillimeterSize(50.8, 25.4) });
            var jobPage = new LantavoJobPage();
            jobPage.JobAreas.Add(new LantavoJobArea { AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 50.8, 25.4) });
            jobFile.JobPages.Add(jobPage);
            // 50 dpi halves the 100 dpi scan to 100 x 50 pixels, which the 90 degree turn makes 50
            // x 100.
            jobFile.ScanSetting = new LantavoScanSetting { OutputResolution = 50, ColorMode = LantavoColorMode.Rgb24ColorMode, Rotation = LantavoRotation.Degree090 };
            jobFile.ScanSetting.FileFormatOutputSetting.ImageDataFormat = LantavoImageDataOutputFormat.TIFF;
            string output = Path.Combine(_folder, "scan.tif");

            _core.DoScanPostProcessing(new LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority.Low, scanned, jobFile, output, null, new LantavoStampSetting(), false, null, false, null, null), null);

            using (var scan = new Bitmap(output))
            {
                // 2 x 1 inch at 50 dpi, turned clockwise: the red left edge is now the top.
                Assert.Equal(new Size(50, 100), scan.Size);
                Assert.Equal(Color.Red.ToArgb(), scan.GetPixel(25, 10).ToArgb());
                Assert.Equal(Color.White.ToArgb(), scan.GetPixel(25, 90).ToArgb());
            }
        }

        [Fact]
        public void PreviewTilesAreCutFromOnePassAndScaled()
        {
            // Tile 0 is the left 100 x 100 pixels scaled by 0.5 to 50 x 50, red at its corner;
            // tile 1 is the right half at full size, all white.
            var tiles = new List<LantavoGffPreviewTile>
            {
                new LantavoGffPreviewTile { Rectangle = new LantavoPixelRectangle(0, 0, 100, 100), Scaling = 0.5, OutputFileName = Path.Combine(_folder, "t0.png"), OutputFileExtension = "png" },
                new LantavoGffPreviewTile { Rectangle = new LantavoPixelRectangle(100, 0, 100, 100), Scaling = 1, OutputFileName = Path.Combine(_folder, "t1.png"), OutputFileExtension = "png" },
            };
            var parameter = new LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority.Low, CreateImage(_folder), LantavoFileType.Image, LantavoColorManagementColorSpace.Rgb, LantavoImageDataFormat.Png, 0,
                                                                       new LantavoMillimeterRectangle(), null, -1, -1, tiles, new LantavoResolution(100), null, new LantavoResolution(100), null, null, null, null, null,
                                                                       LantavoColorMode.Color, null, null, null, null, 1, 1);

            // The same method that wrote a single preview writes one file per tile when given a
            // tiles parameter.
            _core.CreatePreviewByFile(parameter, null);

            using (var first = new Bitmap(tiles[0].OutputFileName))
            using (var second = new Bitmap(tiles[1].OutputFileName))
            {
                Assert.Equal(new Size(50, 50), first.Size);
                Assert.Equal(Color.Red.ToArgb(), first.GetPixel(5, 5).ToArgb());
                Assert.Equal(new Size(100, 100), second.Size);
                Assert.Equal(Color.White.ToArgb(), second.GetPixel(5, 5).ToArgb());
            }
        }
    }
}
