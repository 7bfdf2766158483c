/*
 * Drives one scan core over a real worker process, shared by all tests through a class fixture.
 * The fixture writes a test image into a temporary folder and points the engine paths and the scan
 * source argument at it. It then selects an 8 bit scanner before any test runs. Because the core
 * is shared, each test has to bring it back to Idle with CloseScan. The Scan helper waits for the
 * state to leave ScanRequested and ScanRunning, and then for the engine log. It deletes that log,
 * so the next scan's log is the only file in the log folder.
 */
namespace Lantavo.Tests.Scanner
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Ipc;
    using De.Lantavo.ScanService;
    using De.Lantavo.Scanner;
    using Lantavo.Tests.GraphicsEngine;
    using Lantavo.Tests.Ipc;
    using Xunit;

    /// <summary>
    /// One scan core on its own worker, with an 8 bit scanner whose sheet is a 200 x 100 pixel image.
    /// </summary>
    public sealed class ScanCoreFixture : IDisposable
    {
        public ScanCoreFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "lantavo-scan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Sheet = EngineCoreTests.CreateImage(Folder);
            LogFolder = Path.Combine(Folder, "logs");
            var init = new LantavoIpcCommandInit { GraphicsEnginePath = Folder, GraphicsEngineDataPath = Folder, GraphicsEngineDebugPath = Path.Combine(Folder, "debug"), MaximumTextRenderSize = 200 };
            // The scan source argument names the sheet file that the worker's engine scans; the
            // log folder receives the engine log after each scan.
            Core = new LantavoScanCore(WorkerProcess.Start, init, "/scan_source=\"" + Sheet + "\"", LogFolder);
            // Index 1 and the display name "wide" show up as the serial number "wide#1" that the
            // first test checks.
            var scanner = new LantavoScannerInfo { ScannerIndex = 1, ColorDepth = 8 };
            scanner.ScannerDescription.DisplayName = "wide";
            // Scanner selection has to succeed before any scan request is accepted.
            Assert.True(Core.SetActiveScanner(scanner));
        }

        public string Folder { get; }

        public string Sheet { get; }

        public string LogFolder { get; }

        public LantavoScanCore Core { get; }

        public void Dispose()
        {
            // The core is disposed before the folder it was started with is deleted.
            Core.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The scan core driving a real worker, whose stand-in engine scans the fixture's sheet.
    /// </summary>
    public class ScanCoreTests : IClassFixture<ScanCoreFixture>
    {
        private readonly ScanCoreFixture _fixture;
        private readonly LantavoScanCore _core;

        public ScanCoreTests(ScanCoreFixture fixture)
        {
            _fixture = fixture;
            _core = fixture.Core;
        }

        /// <summary>Requests a scan, waits for its end and returns the engine log kept for it.</summary>
        private string Scan(LantavoColorMode colorMode, bool isPreview)
        {
            // SetScanRequest is accepted only in Idle; in other states it throws, as the state
            // test shows.
            Assert.True(_core.SetScanRequest(new LantavoScanRequest { ColorMode = colorMode, IsPreviewScan = isPreview }));
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms and fails after 30 seconds instead of hanging the test run.
            while (_core.RetrieveState() == LantavoScanState.ScanRequested || _core.RetrieveState() == LantavoScanState.ScanRunning)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "The scan did not end");
                Thread.Sleep(20);
            }

            // The engine's log is moved into the log folder right after the scan ends.
            while (!Directory.Exists(_fixture.LogFolder) || Directory.GetFiles(_fixture.LogFolder).Length == 0)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "No log was kept");
                Thread.Sleep(20);
            }

            // Single needs exactly one log. That holds because each call deletes the log it read.
            string log = Directory.GetFiles(_fixture.LogFolder).Single();
            string text = File.ReadAllText(log);
            File.Delete(log);
            // The log's file name comes first, so callers can check for ScanFinished.txt or
            // ScanError.txt.
            return Path.GetFileName(log) + "\n" + text;
        }

        [Fact]
        public void ScanStreamsTheSheetAndWritesItToAFile()
        {
            Assert.Equal("wide#1", _core.RetrieveScannerInformation().SerialNumber);

            string log = Scan(LantavoColorMode.BlackWhite, false);

            Assert.Equal(LantavoScanState.ScanFinished, _core.RetrieveState());
            Assert.Contains("ScanFinished.txt", log);
            var rows = new MemoryStream();
            _core.RetrievePreviewStream().CopyTo(rows);
            // One byte per sample at 8 bit black and white: 200 samples per row times 100 rows
            // gives 20,000 bytes.
            Assert.Equal(200 * 100, rows.Length);
            var info = _core.RetrievePreviewInfo();
            Assert.Equal(LantavoColorModel.BlackWhite, info.ColorModel);
            Assert.Equal(200u, info.SamplesPerRow);
            Assert.Equal(100u, info.RowsPerImage);
            var result = _core.RetrieveScanResult();
            Assert.True(result.ScanSuccessful);
            // The reported size matches the file on disk.
            Assert.Equal(new FileInfo(result.FullFileName).Length, result.FileSize);
            Assert.True(result.FileSize > 0);
            using (var scanned = new System.Drawing.Bitmap(result.FullFileName))
            {
                Assert.Equal(new System.Drawing.Size(200, 100), scanned.Size);
            }

            // The output file is deleted, and CloseScan returns the shared core to Idle for the
            // next test.
            File.Delete(result.FullFileName);
            Assert.True(_core.CloseScan());
            Assert.Equal(LantavoScanState.Idle, _core.RetrieveState());
        }

        [Fact]
        public void CallsOutsideTheirStatesAreRefused()
        {
            // Asking for a result in Idle throws, and the message names the allowed states and the
            // current one.
            var idle = Assert.Throws<InvalidOperationException>(() => _core.RetrieveScanResult());
            Assert.Equal("Method can only be called in state ScanFinished or ScanError, but is Idle.", idle.Message);

            Scan(LantavoColorMode.BlackWhite, true);

            var busy = Assert.Throws<InvalidOperationException>(() => _core.SetScanRequest(new LantavoScanRequest()));
            Assert.Equal("Method can only be called in state Idle, but is ScanFinished.", busy.Message);
            // A reset is refused with false while a scan is finished but not yet closed.
            Assert.False(_core.ResetScanner());
            // A preview scan writes no file, so the result's file name is empty.
            Assert.Equal(string.Empty, _core.RetrieveScanResult().FullFileName);
            Assert.True(_core.CloseScan());
            // After closing, no preview stream is left.
            Assert.Null(_core.RetrievePreviewStream());
        }

        [Fact]
        public void ScansFollowUpUntilTheScannerIsReset()
        {
            Scan(LantavoColorMode.BlackWhite, true);
            _core.CloseScan();
            // A scan following one that was closed, without a reset, is logged with /follow_up=Y.
            Assert.Contains("/follow_up=Y", Scan(LantavoColorMode.BlackWhite, true));
            _core.CloseScan();
            Assert.True(_core.ResetScanner());
            // After ResetScanner the next scan is logged with /follow_up=N.
            Assert.Contains("/follow_up=N", Scan(LantavoColorMode.BlackWhite, true));
            _core.CloseScan();
            // The colour scan that comes next is logged with /follow_up=N as well.
            Assert.Contains("/follow_up=N", Scan(LantavoColorMode.Color, true));
            _core.CloseScan();
        }

        [Fact]
        public void ScanWithoutASheetEndsInError()
        {
            string away = _fixture.Sheet + ".away";
            // With the sheet moved away the scan cannot read its source. The finally block moves
            // it back so later tests on the shared fixture find it.
            File.Move(_fixture.Sheet, away);
            try
            {
                Assert.Contains("ScanError.txt", Scan(LantavoColorMode.BlackWhite, false));
            }
            finally
            {
                File.Move(away, _fixture.Sheet);
            }

            // The error behind the ScanError state is kept and can be retrieved as the engine call
            // failure type.
            Assert.IsType<LantavoGffCallFailedException>(_core.RetrieveStateException());
            var result = _core.RetrieveScanResult();
            Assert.False(result.ScanSuccessful);
            Assert.Equal(string.Empty, result.FullFileName);
            Assert.Equal(0, result.FileSize);
            // CloseScan returns false after a failed scan.
            Assert.False(_core.CloseScan());
        }
    }
}
