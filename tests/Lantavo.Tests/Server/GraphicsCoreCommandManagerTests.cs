/*
 * Runs size detection, preview and preview-tile commands through the server's graphics core
 * command manager in a real worker process. The constructor creates a test image and limits the
 * manager to one worker thread. It sends both the finished and the error events into `_ends` as a
 * success flag plus the command parameter, so `NextEnd` returns command ends in the order they
 * occur. The tests check the outputs written to disk, the queue ordering with clearing, and that a
 * failed command does not stop the next one.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The server's graphics core command manager running commands in a real worker process.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class GraphicsCoreCommandManagerTests : IDisposable
    {
        /// <summary>
        /// Bounds each wait for a command to end.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoGraphicsCoreCommandManager _manager;
        /// <summary>
        /// Blocking collection because the manager's events are raised on its own threads while the
        /// test waits.
        /// </summary>
        private readonly BlockingCollection<(bool success, LantavoGffCommandParameter parameter)> _ends = new BlockingCollection<(bool, LantavoGffCommandParameter)>();
        private readonly string _image;

        public GraphicsCoreCommandManagerTests()
        {
            Directory.CreateDirectory(ServerData.Reset());
            _image = EngineCoreTests.CreateImage(ServerData.Directory);
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // One worker means queued commands run one after another, which the clearing test
            // depends on.
            _settingManager.ServerSetting.NumberOfGffThreads = 1;
            _manager = new LantavoGraphicsCoreCommandManager(_settingManager);
            _manager.ExecutingCommandFinished += (s, e) => _ends.Add((true, e.CommandParameter));
            _manager.ExecutingCommandError += (s, e) => _ends.Add((false, e.CommandParameter));
        }

        public void Dispose()
        {
            _manager.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// The tag identifies the command to handlers and to the predicate of `ClearAllCommands`;
        /// the two flags are passed through as given.
        /// </summary>
        private static LantavoGffCommandParameterSizeDetect SizeDetect(string file, object tag, EventHandler<LantavoFileDetailDetectEventArgs> init = null, EventHandler<LantavoFileDetailDetectEventArgs> finished = null, EventHandler<LantavoPageDetailDetectEventArgs> page = null, LantavoGffCommandPriority priority = LantavoGffCommandPriority.Normal)
        {
            return new LantavoGffCommandParameterSizeDetect(priority, file, true, true, tag, init, finished, page);
        }

        private (bool success, LantavoGffCommandParameter parameter) NextEnd()
        {
            Assert.True(_ends.TryTake(out var end, Timeout), "no command ended");
            return end;
        }

        [Fact]
        public void SizeDetectionThenAPreviewAndTilesOfItsPageRunInAWorker()
        {
            var pages = new List<LantavoPageDetail>();
            LantavoFileDetail detail = null;
            // The finished handler keeps the file detail; the page handler collects one detail per
            // page.
            var sizeDetect = SizeDetect(_image, "file", finished: (s, e) => detail = e.FileDetail, page: (s, e) => pages.Add(e.PageDetail));

            _manager.AddCommandFromParameter(sizeDetect);

            // The tuple comparison checks that the very parameter object added is the one that
            // ended successfully.
            Assert.Equal((true, sizeDetect), NextEnd());
            Assert.Equal(LantavoFileType.Image, detail.FileType);
            var page = Assert.IsType<LantavoRasterPageDetail>(Assert.Single(pages));
            // The test image is 200 pixels wide.
            Assert.Equal(200, page.SizePixel.Width);

            string output = Path.Combine(ServerData.Directory, "preview.png");
            var progress = new List<double>();
            // Renders the whole page, given in millimeters, into a 100 by 100 box.
            var preview = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.Normal, _image, detail.FileType, detail.ImageDataFormat, 0, new LantavoMillimeterRectangle(0d, 0d, page.Size.Width, page.Size.Height), "preview", 100, 100, output, page.Resolution, (s, e) => progress.Add(e.Progress));
            _manager.AddCommandFromParameter(preview);

            Assert.Equal((true, preview), NextEnd());
            Assert.NotEmpty(progress);
            // The `using` block releases the image file after the size check.
            using (var image = Image.FromFile(output))
            {
                // The aspect ratio is kept: the 200-pixel-wide page is scaled down by half to 100
                // pixels wide, giving 100 by 50.
                Assert.Equal(new Size(100, 50), image.Size);
            }

            // A 100 by 100 pixel region at scaling 0.5 yields a 50 by 50 tile.
            var tile = new LantavoGffPreviewTile { Rectangle = new LantavoPixelRectangle(0, 0, 100, 100), Scaling = 0.5, OutputFileName = Path.Combine(ServerData.Directory, "tile.png"), OutputFileExtension = "png" };
            // Low priority; the many nulls leave the optional settings of the tile command unset.
            var tiles = new LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority.Low, _image, LantavoFileType.Image, LantavoColorManagementColorSpace.Rgb, LantavoImageDataFormat.Png, 0,
                new LantavoMillimeterRectangle(), "tiles", -1, -1, new[] { tile }, page.Resolution, null, page.Resolution, null, null, null, null, null, LantavoColorMode.Color, null, null, null, null, 1, 1);
            _manager.AddCommandFromParameter(tiles);

            Assert.Equal((true, tiles), NextEnd());
            using (var image = new Bitmap(tile.OutputFileName))
            {
                Assert.Equal(new Size(50, 50), image.Size);
                // The pixel at (5, 5) must keep the red of the test image.
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void QueuedCommandsRunByPriorityAndCanBeCleared()
        {
            // The first command holds the only worker until the others are queued.
            var running = new ManualResetEventSlim();
            // The first command's init handler signals `running` and then blocks its worker until
            // `release` is set, or for at most `Timeout`.
            var release = new ManualResetEventSlim();
            var first = SizeDetect(_image, 1, init: (s, e) => { running.Set(); release.Wait(Timeout); });
            var low = SizeDetect(_image, 2, priority: LantavoGffCommandPriority.Low);
            var cleared = SizeDetect(_image, 3);
            var normal = SizeDetect(_image, 4);

            _manager.AddCommandFromParameter(first);
            // Waits until the only worker is busy, so the next three commands stay queued.
            Assert.True(running.Wait(Timeout));
            _manager.AddCommandFromParameter(low);
            _manager.AddCommandFromParameter(cleared);
            _manager.AddCommandFromParameter(normal);
            // Matches size detections whose tag is an int of at most 3; a non-int tag gives null,
            // and `null <= 3` is false. `first` (tag 1) is already running, so only `low` (2) and
            // `cleared` (3) are removed, giving 2; `normal` (4) stays.
            int removed = _manager.ClearAllCommands(x => x.CommandType == LantavoGffCommandType.SizeDetect && (x.CommandParameter.Tag as int?) <= 3);
            // Lets the first command finish only after the queue has been cleared.
            release.Set();

            Assert.Equal(2, removed);
            // The running command ends first, then the one left in the queue.
            Assert.Equal(new[] { first, normal }, new[] { NextEnd().parameter, NextEnd().parameter });
            // Removed commands never run, so they raise neither event; this is checked by a second
            // with no further end.
            Assert.False(_ends.TryTake(out _, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void AFailedCommandRaisesTheErrorAndTheWorkerRunsTheNext()
        {
            // The source file does not exist, so this preview must fail.
            var missing = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.Normal, Path.Combine(ServerData.Directory, "missing.png"), LantavoFileType.Image, LantavoImageDataFormat.Png, 0, new LantavoMillimeterRectangle(), "missing", 100, 100, Path.Combine(ServerData.Directory, "missing-preview.png"), new LantavoResolution(100), null);
            var next = SizeDetect(_image, "next");
            _manager.AddCommandFromParameter(missing);
            _manager.AddCommandFromParameter(next);

            // The failure comes through the error event, and the same single worker then still
            // runs the next command.
            Assert.Equal((false, missing), NextEnd());
            Assert.Equal((true, next), NextEnd());
        }
    }
}
