/*
 * Drives the real worker process over its pipe the way the server does, with one process shared by
 * all tests of WorkerTests through an xUnit class fixture. InitializedWorker creates a temporary
 * folder, starts the worker, and sends one Init command that points all engine paths at that
 * folder. It then keeps the finished reply and writes a test image there using
 * EngineCoreTests.CreateImage. Each test sends commands tagged with a fresh GUID in Info and reads
 * replies until a finishing type arrives. The tests then check that replies carry the right Info.
 * Replies a test leaves unread stay in the shared queue for the next test.
 */
namespace Lantavo.Tests.Ipc
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Ipc;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// One worker process for the tests of this class, initialized once.
    /// </summary>
    public sealed class InitializedWorker : IDisposable
    {
        public InitializedWorker()
        {
            // A GUID-named folder under the temp path serves as engine path, data path and the
            // place for the test files; Dispose deletes it recursively.
            Folder = Path.Combine(Path.GetTempPath(), "lantavo-worker-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Worker = new WorkerProcess();
            var init = new LantavoIpcCommandInit { Info = Guid.NewGuid(), GraphicsEnginePath = Folder, GraphicsEngineDataPath = Folder, GraphicsEngineDebugPath = string.Empty, MaximumTextRenderSize = 200 };
            Worker.Send(init);
            // Init must finish before any other command; its reply is kept so a test can assert
            // Success.
            InitReply = (LantavoIpcReplyCommandFinished)Worker.ReceiveUntil<LantavoIpcReplyCommandFinished>().Last();
            // The image is created after the worker is initialized.
            Image = EngineCoreTests.CreateImage(Folder);
        }

        public string Folder { get; }

        public WorkerProcess Worker { get; }

        public LantavoIpcReplyCommandFinished InitReply { get; }

        public string Image { get; }

        public void Dispose()
        {
            Worker.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The worker program driven over its pipe as the server drives it.
    /// </summary>
    public class WorkerTests : IClassFixture<InitializedWorker>
    {
        private readonly InitializedWorker _fixture;

        public WorkerTests(InitializedWorker fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Builds a PNG histogram command over an empty rectangle at 100 dpi with a new Info each
        /// time, so each command can be told apart by its replies.
        /// </summary>
        private LantavoIpcCommandHistogram Histogram(string inputFile)
        {
            return new LantavoIpcCommandHistogram
            {
                Info = Guid.NewGuid(), InputFile = inputFile, FileType = LantavoFileType.Image, ImageDataFormat = LantavoImageDataFormat.Png,
                Rectangle = new LantavoMillimeterRectangle(), Resolution = new LantavoResolution(100), ColorSpace = LantavoColorManagementColorSpace.Rgb,
            };
        }

        [Fact]
        public void InitThenSizeDetectionReportsTheFileAndItsPage()
        {
            Assert.True(_fixture.InitReply.Success);
            var command = new LantavoIpcCommandSizeDetect { Info = Guid.NewGuid(), InputFile = _fixture.Image, DoExtendedDetection = true, DoDetectColor = true };
            _fixture.Worker.Send(command);

            // Two calls are needed because the worker sends a first, unfinished size reply and
            // later a finished one; the first call stops at the first, the second collects
            // everything up to the next.
            var replies = _fixture.Worker.ReceiveUntil<LantavoIpcReplySizeDetect>();
            replies.AddRange(_fixture.Worker.ReceiveUntil<LantavoIpcReplySizeDetect>());

            Assert.All(replies, r => Assert.Equal(command.Info, r.Info));
            var first = (LantavoIpcReplySizeDetect)replies.First(r => r is LantavoIpcReplySizeDetect);
            var last = (LantavoIpcReplySizeDetect)replies.Last();
            Assert.False(first.Finished);
            Assert.True(last.Finished);
            Assert.Equal(LantavoFileType.Image, last.FileDetail.FileType);
            // Exactly one page-detail reply is expected, carrying a raster page 200 pixels wide.
            var page = Assert.IsType<LantavoRasterPageDetail>(Assert.Single(replies.OfType<LantavoIpcReplyPageDetail>()).PageDetail);
            Assert.Equal(200, page.SizePixel.Width);
        }

        [Fact]
        public void PreviewStreamsItsRowsAndWritesTheFile()
        {
            // The output is written into the fixture folder, so it is removed with the folder.
            string output = Path.Combine(_fixture.Folder, "preview.png");
            var command = new LantavoIpcCommandPreview
            {
                Info = Guid.NewGuid(), InputFile = _fixture.Image, FileType = LantavoFileType.Image, ImageDataFormat = LantavoImageDataFormat.Png,
                Rectangle = new LantavoMillimeterRectangle(), PreviewWidth = 100, PreviewHeight = 100, OutputFile = output, Resolution = new LantavoResolution(100), DataWidth = 24,
            };
            _fixture.Worker.Send(command);

            var replies = _fixture.Worker.ReceiveUntil<LantavoIpcReplyCommandFinished>();

            Assert.All(replies, r => Assert.Equal(command.Info, r.Info));
            var format = Assert.Single(replies.OfType<LantavoIpcReplyGraphicsDataInit>()).DataFormat;
            // DataWidth 24 means 3 bytes per pixel, so 100 columns give 3 × 100 = 300 bytes per
            // line.
            Assert.Equal(300, format.BytesPerLine);
            var data = replies.OfType<LantavoIpcReplyGraphicsData>().ToList();
            // The 100×100 box yields 100×50 pixels, so the streamed rows total 300 × 50 = 15000
            // bytes, with the last data reply flagged EndOfData.
            Assert.Equal(300 * 50, data.Sum(d => d.Data.Length));
            Assert.True(data.Last().EndOfData);
            Assert.True(((LantavoIpcReplyCommandFinished)replies.Last()).Success);
            using (var preview = Image.FromFile(output))
            {
                Assert.Equal(new Size(100, 50), preview.Size);
            }
        }

        [Fact]
        public void HistogramIsSentBackAndAFailedOneAnswersWithAnError()
        {
            var command = Histogram(_fixture.Image);
            _fixture.Worker.Send(command);
            var finished = (LantavoIpcReplyHistogramFinished)_fixture.Worker.ReceiveUntil<LantavoIpcReplyHistogramFinished>().Last();

            Assert.Equal(command.Info, finished.Info);
            // For the fixture image the test expects 5000 counts in bin 0 of the green channel.
            Assert.Equal(5000, ((LantavoHistogramRgb)finished.Histogram).GreenChannel.HistogramData[0]);

            var missing = Histogram(Path.Combine(_fixture.Folder, "missing.png"));
            _fixture.Worker.Send(missing);
            // A missing input file produces an error reply carrying the failed command's Info and
            // a LantavoGffCallFailedException instead of a histogram.
            var error = (LantavoIpcReplyError)_fixture.Worker.ReceiveUntil<LantavoIpcReplyError>().Last();

            Assert.Equal(missing.Info, error.Info);
            Assert.IsType<De.Lantavo.GraphicsEngine.LantavoGffCallFailedException>(error.Error);
        }

        [Fact]
        public void ParallelCommandsTagTheirRepliesWithTheirOwnIds()
        {
            // Width and height -1 are passed to the preview here, and DataWidth 8 is used for it.
            var preview = new LantavoIpcCommandPreview
            {
                Info = Guid.NewGuid(), InputFile = _fixture.Image, FileType = LantavoFileType.Image, ImageDataFormat = LantavoImageDataFormat.Png,
                Rectangle = new LantavoMillimeterRectangle(), PreviewWidth = -1, PreviewHeight = -1, OutputFile = Path.Combine(_fixture.Folder, "p2.png"), Resolution = new LantavoResolution(100), DataWidth = 8,
            };
            var histograms = Enumerable.Range(0, 4).Select(i => Histogram(_fixture.Image)).ToList();
            _fixture.Worker.Send(preview);
            // All five commands are sent before any reply is read, so the worker has them pending
            // at once and their replies may interleave.
            histograms.ForEach(_fixture.Worker.Send);

            var replies = new System.Collections.Generic.List<LantavoIpcCommandBase>();
            // Reads one reply at a time until all four histogram-finished replies and the
            // preview's finished reply have arrived, in whatever order the worker sends them.
            while (replies.OfType<LantavoIpcReplyHistogramFinished>().Count() < 4 || !replies.OfType<LantavoIpcReplyCommandFinished>().Any())
            {
                replies.AddRange(_fixture.Worker.ReceiveUntil<LantavoIpcCommandBase>());
            }

            Assert.All(replies.OfType<LantavoIpcReplyGraphicsData>(), r => Assert.Equal(preview.Info, r.Info));
            // Sorting both GUID lists makes the comparison independent of the order in which the
            // histograms finish.
            Assert.Equal(histograms.Select(h => h.Info).OrderBy(g => g), replies.OfType<LantavoIpcReplyHistogramFinished>().Select(r => r.Info).OrderBy(g => g));
            // Progress replies may come from any of the five commands but must name one of them.
            Assert.All(replies.OfType<LantavoIpcReplyProgress>(), r => Assert.Contains(r.Info, histograms.Select(h => h.Info).Concat(new[] { preview.Info })));
        }

        [Fact]
        public void DitheredPrintObjectIsPrintedIntoAFolder()
        {
            string pgf = Path.Combine(_fixture.Folder, "po.pgf");
            var printObject = EngineCoreTests.CreatePrintObject(_fixture.Image, pgf);
            // Dithering writes the .pgf file that the print command below reads through
            // printObject.PrintTask.
            var dither = new LantavoIpcCommandDither { Info = Guid.NewGuid(), PrintObject = printObject, OutputFile = pgf, IccContainer = new LantavoIccContainer() };
            _fixture.Worker.Send(dither);
            var dithered = (LantavoIpcReplyCommandFinished)_fixture.Worker.ReceiveUntil<LantavoIpcReplyCommandFinished>().Last();
            Assert.True(dithered.Success);
            Assert.Equal(dither.Info, dithered.Info);

            string outFolder = Path.Combine(_fixture.Folder, "printer");
            Directory.CreateDirectory(outFolder);
            // A folder connection makes the printer write its output as a file into outFolder; the
            // print-mode setup is empty.
            var print = new LantavoIpcCommandGffCallPrint
            {
                Info = Guid.NewGuid(), PrintTask = printObject.PrintTask, PrintModeSetup = string.Empty,
                Printer = new LantavoPrinterInfo { ActiveConnection = new LantavoConnectionFolder { FolderName = outFolder }, GffSetup = "/port=(/file=p.cfg)" },
            };
            _fixture.Worker.Send(print);
            var replies = _fixture.Worker.ReceiveUntil<LantavoIpcReplyPrintFinished>();

            Assert.True(((LantavoIpcReplyPrintFinished)replies.Last()).Success);
            // One cost-tracking reply is expected, with print object id 41.
            Assert.Equal(41, Assert.Single(replies.OfType<LantavoIpcReplyCostTrackingData>()).PrintObjectId);
            // The folder must hold exactly one file, a 400×200 bitmap.
            using (var sheet = new Bitmap(Assert.Single(Directory.GetFiles(outFolder))))
            {
                Assert.Equal(new Size(400, 200), sheet.Size);
            }
        }

        [Fact]
        public void WorkerOnAPipeNobodyOpensEnds()
        {
            // Starts the worker directly, without a pipe server, so nothing ever accepts its
            // connection; the process must still exit within 30 s with code 0.
            using (var process = WorkerProcess.Start("lantavo-test-nobody-" + Guid.NewGuid().ToString("N")))
            {
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void ScannerIsSetUpAndScansTheSheetItIsGiven()
        {
            var scanner = new LantavoScannerInfo { ScannerIndex = 2, ColorDepth = 8 };
            scanner.ScannerDescription.DisplayName = "wide";
            // Sends one scanner command and expects exactly one reply tagged with the same Info;
            // ReceiveUntil with the base type returns after one reply.
            Func<LantavoScannerCommand, string, LantavoIpcCommandBase> send = (what, parameter) =>
            {
                var command = new LantavoIpcCommandScanner { Info = Guid.NewGuid(), ScannerCommand = what, ScannerInfo = scanner, AdditionalJobParameter = parameter };
                _fixture.Worker.Send(command);
                var reply = _fixture.Worker.ReceiveUntil<LantavoIpcCommandBase>().Single();
                Assert.Equal(command.Info, reply.Info);
                return reply;
            };

            Assert.True(((LantavoIpcReplyCommandFinished)send(LantavoScannerCommand.Init, null)).Success);
            // The status serial number is expected to combine the display name and the scanner
            // index as "wide#2".
            Assert.Equal("wide#2", ((LantavoIpcReplyScannerStatus)send(LantavoScannerCommand.Status, null)).Status.SerialNumber);
            // Update passes the fixture image as the scan source through the additional job
            // parameter, so the following scan reads that file.
            Assert.True(((LantavoIpcReplyCommandFinished)send(LantavoScannerCommand.Update, "/scan_source=\"" + _fixture.Image + "\"")).Success);
            string output = Path.Combine(_fixture.Folder, "scan.pgf");
            _fixture.Worker.Send(new LantavoIpcCommandScan { Info = Guid.NewGuid(), ScannerInfo = scanner, OutputFileName = output, IsMainScan = true });
            var replies = _fixture.Worker.ReceiveUntil<LantavoIpcReplyCommandFinished>();

            Assert.True(((LantavoIpcReplyCommandFinished)replies.Last()).Success);
            Assert.False(Assert.Single(replies.OfType<LantavoIpcReplyGraphicsDataInit>()).DataFormat.IsColor);
            // With ColorDepth 8 the data is not color, and the streamed bytes are expected to
            // total 200 × 100 = 20000.
            Assert.Equal(200 * 100, replies.OfType<LantavoIpcReplyGraphicsData>().Sum(d => d.Data.Length));
            Assert.True(File.Exists(output));
        }
    }
}
