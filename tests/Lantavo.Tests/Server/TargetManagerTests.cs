/*
 * Tests the server's target manager directly, built on real session, callback, setting and
 * print-service managers and a faked media manager, over a data folder that is emptied at the
 * start of each test. The constructor writes one static printer definition for the models P100 and
 * P200. Each test then makes target managers through Start, which routes their change events into
 * one shared queue before initializing them; a second Start plays a server restart over the same
 * folder. Most waits poll for at most ten seconds, but taking from a consuming enumerable blocks
 * until enough items arrive. Every target manager made is kept and disposed along with the shared
 * managers.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// Runs one after the other with the other tests of the shared data folder, since the
    /// constructor deletes that folder.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class TargetManagerTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoCallbackManager _callbackManager;
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoPrintServiceManager _printServiceManager;
        /// <summary>
        /// Answers only GetMediaInfoSubsetsByMediaGroupId; that answer gives a host printer its
        /// default media ids when no real media manager is attached.
        /// </summary>
        private readonly InterfaceFake<ILantavoMediaManager> _mediaManager = new InterfaceFake<ILantavoMediaManager>();
        /// <summary>
        /// A monitor session logged on in the constructor; the test of installed printers reads
        /// from its InformedChanges.
        /// </summary>
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        private readonly List<LantavoTargetManager> _targetManagers = new List<LantavoTargetManager>();
        /// <summary>
        /// Collects the TargetChanged events of every manager made by Start, so a restarted manager
        /// adds to the same queue as the first one.
        /// </summary>
        private readonly BlockingCollection<LantavoTargetChangedEventArgs> _changes = new BlockingCollection<LantavoTargetChangedEventArgs>();

        public TargetManagerTests()
        {
            // The folder is emptied before the setting manager is made, so settings and saved
            // printers from an earlier test cannot leak in.
            ServerData.Reset();
            _sessionManager.Initialize();
            _callbackManager = new LantavoCallbackManager(_sessionManager);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            _printServiceManager = new LantavoPrintServiceManager(_sessionManager);
            _sessionManager.LogOn(_client);
            // The single faked media subset has id 42, which is why a host printer installed
            // through Start gets 42 as both default media ids.
            var subset = new LantavoMediaInfoSubset();
            subset.Identifier.MediaId = 42;
            _mediaManager.Answer(nameof(ILantavoMediaManager.GetMediaInfoSubsetsByMediaGroupId), args => new[] { subset });

            Directory.CreateDirectory(_settingManager.ServerSetting.PrinterDirectory);
            // Both test models sit in one definition as "P100;P200", and InitializeHostPrinter
            // accepts either of them.
            WriteDefinition(Path.Combine(_settingManager.ServerSetting.StaticPrinterDirectory, "plotter"), "plotter", "P100;P200", null);
        }

        [Fact]
        public void TheMediaManagerGivesThePrintersMediaAndAClonedUserMediaIsSavedAndReadBack()
        {
            string mediaFolder = Path.Combine(_settingManager.ServerSetting.StaticPrinterDirectory, "plotter", "media");
            var media = new LantavoMediaInfo { MediaId = 100, DisplayName = "Bond", PhysicalPath = Path.Combine(mediaFolder, "bond.xml") };
            var version = new LantavoMediaInfoVersion { Id = 1 };
            version.MediaType.MediaTypeParameter = "BOND";
            var printMode = new LantavoPrintMode { Id = 1 };
            printMode.PrintModeVersions.Add(new LantavoPrintModeVersion { Id = 1, IsActive = true, DisplayName = "Normal", ResolutionX = 600, ResolutionY = 600 });
            version.MediaColorantCompatibilities.Add(new LantavoMediaColorantCompatibility { PrintModes = { printMode } });
            media.MediaInfoVersions.Add(version);
            // Stores the shipped media as bond.xml in the printer's media folder before the
            // managers start, so the media manager finds it when it initializes.
            Assert.True(new LantavoMediaStorage().Store(media));
            var targetManager = new LantavoTargetManager(_sessionManager, _printServiceManager, _callbackManager, _settingManager, new LantavoProviders());
            _targetManagers.Add(targetManager);
            var tagManager = new LantavoTagManager(_sessionManager, _settingManager);
            tagManager.Initialize();
            var mediaManager = new LantavoMediaManager(new LantavoMediaStorage(), targetManager, _sessionManager, tagManager, _settingManager);
            targetManager.Initialize();
            mediaManager.Initialize(new InterfaceFake<ILantavoFileTransferManager>().Object);

            // P100 matches the static definition; its media folder holds the bond media, which
            // becomes the default colour media 100.
            targetManager.InitializeHostPrinter("P100", null);

            long printerId = targetManager.HostPrinter.Id;
            Assert.Equal(100, targetManager.HostPrinter.DefaultColorMediaId);
            var bond = mediaManager.GetMediaInfoSubsetsByTargetId(printerId).Single();
            Assert.Equal(("Bond", 600.0), (bond.DisplayName, bond.PrintModeSubsets.Single().PrintingResolution.HorizontalDpi));
            // Deleting the stored media 100 of group 7 is refused, whereas the user clone below
            // can be deleted.
            Assert.Throws<ArgumentException>(() => mediaManager.DeleteMedia(100, 7));

            // The clone is written as a second file next to bond.xml, so the wait below takes any
            // file with another name as the clone's file.
            long cloneId = mediaManager.CloneMedia(100, 7, "My bond", null, true, 1);

            Assert.Equal(LantavoMediaCreator.User, mediaManager.GetMediaInfo(new LantavoMediaIdentifier { MediaGroupId = 7, MediaId = cloneId }).Creator);
            string clonePath = null;
            Assert.True(SpinWaitFor(() => (clonePath = Directory.GetFiles(mediaFolder).FirstOrDefault(x => Path.GetFileName(x) != "bond.xml")) != null));
            // The manager stores without waiting; the file is read only once its writing has ended, since a
            // reader holding it open makes a store that starts meanwhile fail.
            DateTime written = WaitUntilWritten(clonePath, DateTime.MinValue);
            Assert.Contains(new LantavoMediaStorage().FetchAllMediaForPrinter(mediaFolder, 7), x => x.MediaId == cloneId && x.DisplayName == "My bond");
            Assert.Equal(new[] { 100L, cloneId }, mediaManager.GetMediaInfoSubsetsByTargetId(printerId).Select(x => x.Identifier.MediaId).OrderBy(x => x));
            mediaManager.SetUserMediaTags(cloneId, 7, new[] { 3 });
            // Passes the first write time, so the wait only ends once the tag change has rewritten
            // the file and the file has stopped changing.
            WaitUntilWritten(clonePath, written);
            Assert.Contains(new LantavoMediaStorage().FetchAllMediaForPrinter(mediaFolder, 7), x => x.MediaId == cloneId && x.UserTags?.SequenceEqual(new[] { 3 }) == true);
            mediaManager.DeleteMedia(cloneId, 7);
            // After the delete, only bond.xml is left, which shows the clone's file is removed and
            // not just hidden.
            Assert.Single(Directory.GetFiles(mediaFolder));
            mediaManager.Dispose();
            tagManager.Dispose();
        }

        /// <summary>
        /// Disposes every target manager made by the tests, including the restarted ones, before
        /// the managers they were built on.
        /// </summary>
        public void Dispose()
        {
            _targetManagers.ForEach(x => x.Dispose());
            _settingManager.Dispose();
            _callbackManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void TheHostPrinterIsInstalledForItsModelSavedAndReadAgainAfterARestart()
        {
            var targetManager = Start();
            // Before InitializeHostPrinter no host printer exists, even though the definition is
            // already listed as available.
            Assert.Null(targetManager.HostPrinter);
            Assert.Equal("Plotter", targetManager.AvailablePrinterInfos.Single().PrinterDescription.DisplayName);

            // P200 is the second entry of "P100;P200", so a model is matched inside the semicolon
            // list and not only against the whole string.
            targetManager.InitializeHostPrinter("P200", null);

            LantavoInstalledPrinter printer = targetManager.HostPrinter;
            Assert.Equal((42L, 42L), (printer.DefaultColorMediaId, printer.DefaultMonoMediaId));
            Assert.IsType<LantavoConnectionFolder>(printer.ActiveConnection);
            Assert.Same(printer, targetManager.GetTarget(printer.Id));
            // Blocks until two change events have come in and expects one of them to be the Add of
            // the new printer.
            Assert.Contains(_changes.GetConsumingEnumerable().Take(2), x => x.ChangeType == LantavoTargetChangeTypes.Add && x.TargetId == printer.Id);
            Assert.True(_client.InformedChanges.TryTake(out LantavoChanges informed, Wait));
            Assert.True(informed.HasFlag(LantavoChanges.InstalledTargets));
            // The installed printer is saved in the printer directory under its id with the
            // extension ".XML"; the restart below reads it back from there.
            Assert.True(File.Exists(Path.Combine(_settingManager.ServerSetting.PrinterDirectory, printer.Id + ".XML")));

            var restarted = Start();
            Assert.Equal(printer.Id, restarted.HostPrinter.Id);
            // After the restart, the display name is the network setting's host name, and the
            // printer is not available until a print service logs on.
            Assert.Equal(_settingManager.NetworkSetting.HostName, restarted.HostPrinter.DisplayName);
            Assert.False(restarted.HostPrinter.IsAvailable);
            Assert.IsType<LantavoConnectionFolder>(restarted.HostPrinter.ActiveConnection);
        }

        [Fact]
        public void AnUpdatedPrinterKeepsItsReportedStateIsSavedAndTellsWhatChanged()
        {
            var targetManager = Start();
            targetManager.InitializeHostPrinter("P100", null);
            long id = targetManager.HostPrinter.Id;
            targetManager.HostPrinter.PrinterStateInfo.State.Errors = LantavoPrinterErrors.CounterMismatch;
            // The update is a deep clone that is paused and has an empty state, so the assertions
            // can tell the state the manager keeps apart from the clone's own.
            var update = targetManager.HostPrinter.DeepClone();
            update.IsPaused = true;
            update.PrinterStateInfo = new LantavoPrinterStateInfo();
            // Drains the events of the installation so that the next event taken can only come
            // from UpdateTarget.
            while (_changes.TryTake(out _)) { }

            targetManager.UpdateTarget(update);

            Assert.Same(update, targetManager.HostPrinter);
            // The manager puts the update instance in place but carries the previously reported
            // CounterMismatch error over into it.
            Assert.Equal(LantavoPrinterErrors.CounterMismatch, update.PrinterStateInfo.State.Errors);
            Assert.True(_changes.TryTake(out var change, Wait));
            Assert.True(change.ChangeType.HasFlag(LantavoTargetChangeTypes.HostPrinterSetting));
            // A fresh manager reading the saved printer sees the pause, which shows that
            // UpdateTarget saves the printer.
            Assert.True(Start().HostPrinter.IsPaused);
            // An update whose id belongs to no installed target is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => targetManager.UpdateTarget(new LantavoInstalledPrinter { Id = id + 1 }));
        }

        [Fact]
        public void APrintServiceLoggingOnTakesTheHostPrinterAndMakesItAvailable()
        {
            var targetManager = Start();
            targetManager.InitializeHostPrinter("P100", null);
            var printService = new FakeSession(Guid.NewGuid(), LantavoClientTypes.PrintService);

            _sessionManager.LogOn(printService);

            // The print service's log-on is handled asynchronously, hence the polling for
            // availability and, after log-off, for unavailability.
            Assert.True(SpinWaitFor(() => targetManager.HostPrinter.IsAvailable));
            Assert.Equal(printService.ClientId, targetManager.GetPrintServiceForPrinter(targetManager.HostPrinter.Id));
            // The print service's session is called with OnServiceAddPrinter; Take(1) blocks until
            // that first callback has arrived.
            Assert.Contains(printService.Callbacks.GetConsumingEnumerable().Take(1), x => x.name == nameof(ILantavoServiceCallback.OnServiceAddPrinter));

            _sessionManager.LogOff(printService.ClientId);
            Assert.True(SpinWaitFor(() => !targetManager.HostPrinter.IsAvailable));
        }

        [Fact]
        public void TheOpenApiCounterFollowsThePrinterWithinTwoHundredPagesAndIsAMismatchBeyond()
        {
            var targetManager = Start();
            targetManager.InitializeHostPrinter("P100", null);
            var printer = targetManager.HostPrinter;
            // The manager only follows the counter once the printer state carries the OpenApi
            // part.
            printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi();

            // A first report of 150 stays within the 200 pages the test's name allows and is saved
            // as hostprinter.ctr in the printer directory.
            targetManager.UpdatePrinterStateInfo(Report(150), printer.Id, LantavoClientTypes.PrintService);
            Assert.Equal(0, (long)(printer.PrinterStateInfo.State.Errors & LantavoPrinterErrors.CounterMismatch));
            Assert.Equal(150, LantavoXmlManager.DeserializeFrom<LantavoOpenApiCounters>(Path.Combine(_settingManager.ServerSetting.PrinterDirectory, "hostprinter.ctr")).TotalCounter);

            // Going from 150 to 1000 is 850 pages, beyond 200, so CounterMismatch is set.
            targetManager.UpdatePrinterStateInfo(Report(1000), printer.Id, LantavoClientTypes.PrintService);
            Assert.True(printer.PrinterStateInfo.State.Errors.HasFlag(LantavoPrinterErrors.CounterMismatch));

            // Overwriting the counter with zero clears the mismatch flag again.
            targetManager.ResetHostPrinterCounter(LantavoHostPrinterCounterReset.OverwriteWithZero);
            Assert.Equal(0, (long)(printer.PrinterStateInfo.State.Errors & LantavoPrinterErrors.CounterMismatch));
            Assert.Throws<ArgumentException>(() => targetManager.UpdatePrinterStateInfo(Report(1), printer.Id + 1, null));
        }

        [Fact]
        public void WithoutAMatchingModelOrBeforeInitializingThereIsNoHostPrinter()
        {
            var targetManager = new LantavoTargetManager(_sessionManager, _printServiceManager, _callbackManager, _settingManager, new LantavoProviders());
            _targetManagers.Add(targetManager);
            // GetTarget before Initialize throws InvalidOperationException and does not answer
            // with nothing.
            Assert.Throws<InvalidOperationException>(() => targetManager.GetTarget(1));

            targetManager.MediaManager = _mediaManager.Object;
            targetManager.Initialize();
            // X9 matches no model of the definition, so no host printer is made, and a counter
            // reset then throws InvalidOperationException.
            targetManager.InitializeHostPrinter("X9", null);
            Assert.Null(targetManager.HostPrinter);
            Assert.Throws<InvalidOperationException>(() => targetManager.ResetHostPrinterCounter(LantavoHostPrinterCounterReset.ReadFromPrinter));
        }

        [Fact]
        public void APrinterPackageIsInstalledAndOneWithoutDefinitionsOrWithAMissingFolderIsRefused()
        {
            var targetManager = Start();
            var added = new BlockingCollection<LantavoAvailablePrinterChangedEventArgs>();
            targetManager.AvailablePrinterChanged += (sender, e) => added.Add(e);
            string package = Path.Combine(ServerData.Directory, "package");
            WriteDefinition(package, "plotter300", "P300", null);

            // Installing a package copies its definition into the static printer directory and
            // raises AvailablePrinterChanged with the new definition.
            Assert.True(targetManager.AddOrUpdateAvailablePrinter(package, Serializer));

            Assert.True(added.TryTake(out var e300, Wait));
            Assert.Equal("P300", e300.NewPrinterInfos.Single().PrinterDescription.Model);
            Assert.Equal(new[] { "P100;P200", "P300" }, targetManager.AvailablePrinterInfos.Select(x => x.PrinterDescription.Model).OrderBy(x => x));
            Assert.True(File.Exists(Path.Combine(targetManager.StaticPrinterDirectory, "plotter300", "plotter300.xml")));

            // A later version of the same definition updates it in place.
            string update = Path.Combine(ServerData.Directory, "update");
            // Reuses the template id of the P300 definition, so the manager treats version 1.1 as
            // the same definition and updates it instead of adding one.
            WriteDefinition(update, "plotter300", "P300", null, e300.NewPrinterInfos.Single().Template.Id, "1.1");
            Assert.True(targetManager.AddOrUpdateAvailablePrinter(update, Serializer));
            Assert.Equal("1.1", targetManager.AvailablePrinterInfos.Single(x => x.PrinterDescription.Model == "P300").LantavoHeader.XmlFile.Version);

            // A folder without definitions gives false, while a folder that does not exist throws
            // ArgumentException.
            Assert.False(targetManager.AddOrUpdateAvailablePrinter(Directory.CreateDirectory(Path.Combine(ServerData.Directory, "empty")).FullName, Serializer));
            Assert.Throws<ArgumentException>(() => targetManager.AddOrUpdateAvailablePrinter(Path.Combine(ServerData.Directory, "missing"), Serializer));
            string withoutBidi = Path.Combine(ServerData.Directory, "bidi");
            WriteDefinition(withoutBidi, "plotter400", "P400", "bidi");
            // The bidi path names a folder that is not in the package, which throws
            // DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => targetManager.AddOrUpdateAvailablePrinter(withoutBidi, Serializer));
            // The two counts show that neither the refused packages nor the update added an entry.
            Assert.Equal(2, targetManager.AvailablePrinterInfos.Count());
        }

        /// <summary>
        /// Lists the OpenApi state type so the serializer can write and read printer infos that
        /// hold it; it both writes the test definitions and is handed to the manager to read
        /// packages.
        /// </summary>
        private static XmlSerializer Serializer { get; } = new XmlSerializer(typeof(LantavoPrinterInfo), new[] { typeof(LantavoPrinterStatePrinterSpecificOpenApi) });

        /// <summary>Writes a printer definition of vendor DORRELOR with a folder connection and its media folder.</summary>
        private static void WriteDefinition(string folder, string name, string models, string bidiPath, Guid templateId = default, string version = "1.0")
        {
            Directory.CreateDirectory(Path.Combine(folder, "media"));
            var definition = new LantavoPrinterInfo { GffSetup = "/port=(/file=p.cfg)" };
            definition.PrinterDescription.Vendor = "DORRELOR";
            definition.PrinterDescription.Model = models;
            definition.PrinterDescription.DisplayName = "Plotter";
            // A new template id on each call unless one is given; giving an existing id marks the
            // definition as an update of that one.
            definition.Template.Id = templateId == Guid.Empty ? Guid.NewGuid() : templateId;
            definition.Template.MediaPath = "media";
            definition.Template.MediaGroupId = 7;
            definition.Template.BidiPath = bidiPath;
            definition.LantavoHeader.XmlFile.Version = version;
            // Points the folder connection into the data folder, so the restarted host printer and
            // the installed one both get a LantavoConnectionFolder.
            definition.Connections.Folder.Add(new LantavoConnectionFolder { FolderName = Path.Combine(ServerData.Directory, "out") });
            using (var stream = File.Create(Path.Combine(folder, name + ".xml")))
            {
                Serializer.Serialize(stream, definition);
            }
        }

        /// <summary>
        /// Makes a state report that carries nothing but an OpenApi total counter, which is the
        /// only part the counter test feeds to the manager.
        /// </summary>
        private static LantavoPrinterStateInfo Report(long total)
        {
            var report = new LantavoPrinterStateInfo();
            report.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi { Counter = new LantavoOpenApiCounters { TotalCounter = total } };
            return report;
        }

        /// <summary>
        /// First waits until the file's write time is later than after, then samples write time and
        /// length 300 ms apart until neither changes, and returns the last stable write time so
        /// that it can serve as after for the next wait.
        /// </summary>
        private static DateTime WaitUntilWritten(string path, DateTime after)
        {
            Assert.True(SpinWaitFor(() => File.GetLastWriteTimeUtc(path) > after));
            DateTime written;
            long length;
            do
            {
                written = File.GetLastWriteTimeUtc(path);
                length = new FileInfo(path).Length;
                System.Threading.Thread.Sleep(300);
            }
            while (written != File.GetLastWriteTimeUtc(path) || length != new FileInfo(path).Length);
            return written;
        }

        private static bool SpinWaitFor(Func<bool> condition)
        {
            // Gives false after ten seconds instead of throwing, so callers wrap it in
            // Assert.True.
            return System.Threading.SpinWait.SpinUntil(condition, Wait);
        }

        /// <summary>
        /// Makes a target manager that is registered for disposal, uses the faked media manager and
        /// reports its changes into _changes; Initialize then reads the definitions and any printer
        /// saved in the data folder.
        /// </summary>
        private LantavoTargetManager Start()
        {
            var targetManager = new LantavoTargetManager(_sessionManager, _printServiceManager, _callbackManager, _settingManager, new LantavoProviders());
            _targetManagers.Add(targetManager);
            targetManager.MediaManager = _mediaManager.Object;
            targetManager.TargetChanged += (sender, e) => _changes.Add(e);
            targetManager.Initialize();
            return targetManager;
        }
    }
}
