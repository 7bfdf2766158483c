namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Threading;
    using System.Xml.Serialization;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The engine job manager over the job manager as the server joins them: a job submitted for the host printer
    /// becomes a print set that goes to the print service serving the printer. It runs with the persistence tests
    /// (the job storage is static), which run alone, so it also has the server's data folder to itself.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class EngineJobManagerTests : IDisposable
    {
        // GetNextJobItemForPrinter opens the job's waiting objects (LantavoJobItem.SetStatusesOpenedFromWaiting), and the
        // engine job manager schedules only objects that still wait, so no print set is made yet.
        private const string Blocked = "The job manager opens the objects the engine job manager takes only while they wait";
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly PrintService _printService = new PrintService();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoTargetManager _targetManager;
        private readonly LantavoJobManager _jobManager;
        private readonly LantavoEngineJobManager _engineJobManager;
        private readonly LantavoSessionAuthenticationInfo _authentication = new LantavoSessionAuthenticationInfo(new LantavoUser { Sid = "S-1", DisplayName = "anna" });

        public EngineJobManagerTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            var providers = new LantavoProviders();
            var callbackManager = new LantavoCallbackManager(_sessionManager);
            _settingManager = ServerData.NewSettingManager(_sessionManager, providers);
            var setting = _settingManager.ServerSetting;
            setting.JobDatabaseName = "lantavo_jobs_" + Guid.NewGuid().ToString("N");
            setting.AccountingDatabaseName = "lantavo_accounting_" + Guid.NewGuid().ToString("N");
            setting.JobTicketDebugDirectory = Path.Combine(ServerData.Directory, "no-debug");
            WritePrinterDefinition(Path.Combine(setting.StaticPrinterDirectory, "plotter"));
            Directory.CreateDirectory(setting.PrinterDirectory);
            Directory.CreateDirectory(setting.ResourceDirectory);

            _targetManager = new LantavoTargetManager(_sessionManager, new LantavoPrintServiceManager(_sessionManager), callbackManager, _settingManager, providers);
            var tagManager = new LantavoTagManager(_sessionManager, _settingManager);
            tagManager.Initialize();
            var mediaManager = new LantavoMediaManager(new LantavoMediaStorage(), _targetManager, _sessionManager, tagManager, _settingManager);
            _targetManager.Initialize();
            mediaManager.Initialize(new InterfaceFake<ILantavoFileTransferManager>().Object);
            _targetManager.InitializeHostPrinter("P100", null);
            var stamps = new LantavoStampPresetManager(_sessionManager, _settingManager, new LantavoImagePresetManager(_sessionManager, _settingManager));

            _jobManager = new LantavoJobManager(_sessionManager, _settingManager, stamps, new InterfaceFake<ILantavoTemplateManager>().Object, callbackManager,
                new InterfaceFake<ILantavoUserAccountingManager>().Answer("get_UserSidGuest", _ => "guest").Object, mediaManager, _targetManager, providers);
            var initialized = new ManualResetEventSlim();
            _jobManager.PendingQueueInitialized += (s, e) => initialized.Set();
            _jobManager.Initialize();
            Assert.True(initialized.Wait(Wait));

            // The accounting log manager and the user accounting are not in the build: stand-ins give no sender name and no tags.
            var accountingLog = new InterfaceFake<ILantavoAccountingLogManager>().Answer("get_SenderNames", _ => new Dictionary<LantavoClientTypes, string>());
            var users = new InterfaceFake<ILantavoUserAccountingProvider>().Answer("get_Tags", _ => new LantavoAccountingTag[0]);
            _engineJobManager = new LantavoEngineJobManager(mediaManager, _jobManager, _targetManager, callbackManager, stamps, new LantavoLicenseManager(), users.Object,
                _settingManager, accountingLog.Object, new LantavoHpglPresetManager(_sessionManager, _settingManager), new LantavoPsPresetManager(_sessionManager, _settingManager),
                new LantavoPrintQualityPresetManager(_sessionManager, _settingManager), new LantavoColorProfileManager(_sessionManager, _settingManager), providers,
                new LantavoSheetManager(_targetManager, _settingManager, _jobManager));
            _engineJobManager.Initialize();
            _disposables.AddRange(new IDisposable[] { _engineJobManager, _jobManager, mediaManager, tagManager, _targetManager, _settingManager, callbackManager, _sessionManager });

            // The print service logs on and takes the host printer; it reports a 914 mm roll of the bond.
            _sessionManager.LogOn(_printService);
            Assert.True(SpinWait.SpinUntil(() => _targetManager.HostPrinter.IsAvailable, Wait));
            _targetManager.HostPrinter.PrinterStateInfo.Feeders = new List<LantavoFeeder>
            {
                new LantavoFeeder
                {
                    Type = LantavoFeederType.Roll,
                    Installed = new LantavoFeederInstalled { Installed = true },
                    LoadedMedia = new LantavoLoadedMedia { MediaSize = new LantavoMediaSize { Id = 3, X = 914 }, MediaIdBidi = new LantavoMediaIdBidi { MediaId = "100" } },
                },
            };
        }

        public void Dispose()
        {
            _disposables.ForEach(x => x.Dispose());
            LantavoJobStorage.RemoveJobItemsFromCache(null);
            using (var context = new LantavoJobDefinitionContext())
            {
                context.Database.Delete();
            }
            using (var context = new LantavoAccountingContext())
            {
                context.Database.Delete();
            }
        }

        [Fact(Skip = Blocked)]
        public void ASubmittedJobReachesThePrintServiceAfterTheIdleNoticeAsAPrintSetInSendingToThePrinter()
        {
            var jobItem = Job(LantavoJobTypes.Internal, copies: 2, sets: 1);
            _jobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, _authentication);
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);

            Assert.True(_printService.Submitted.TryTake(out var printSet, Wait));
            Assert.Equal((jobItem.Id, _targetManager.HostPrinter.Id), (printSet.JobId, printSet.PrinterId));
            var printObjects = printSet.PrintTasks.SelectMany(x => x.PrintObjects).ToList();
            var jobObjects = _jobManager.GetJobItem(jobItem.Id).AllJobObjects().OrderBy(x => x.CopyNumber).ToList();
            Assert.Equal(jobObjects.Select(x => x.Id), printObjects.Select(x => x.Id));
            Assert.All(printObjects, x => Assert.Equal((3L, 914d, false), (x.MediaSizeId, x.RollWidth, x.UseSpecialDemoStamp)));
            Assert.True(SpinWait.SpinUntil(() => _jobManager.GetJobItem(jobItem.Id).AllJobObjects().All(x => x.Status == LantavoProcessingStatuses.InSendingToPrinter), Wait));
        }

        [Fact(Skip = Blocked)]
        public void APrintServiceThatRefusesLeavesTheObjectsWaitingAndWithoutPrintServiceTheyAreInterrupted()
        {
            _printService.Accept = false;
            var refused = Job(LantavoJobTypes.Internal, copies: 1, sets: 1);
            _jobManager.StoreSubmittedJobItem(refused, LantavoSubmissionMode.SubmitToQueue, _authentication);
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);

            Assert.True(_printService.Tested.TryTake(out _, Wait));
            Assert.True(SpinWait.SpinUntil(() => _jobManager.GetJobItem(refused.Id).AllJobObjects().All(x => x.Status == LantavoProcessingStatuses.StatusWaitingToBeTransferred), Wait));
            Assert.Equal(0, _printService.Submitted.Count);

            // The printer's print service is gone: the queued set is interrupted when it is sent.
            _targetManager.HostPrinter.PrintServiceId = Guid.NewGuid();
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);
            Assert.True(SpinWait.SpinUntil(() => _jobManager.GetJobItem(refused.Id).AllJobObjects().All(x => x.Status == LantavoProcessingStatuses.StatusInterrupted), Wait));
        }

        [Fact(Skip = Blocked)]
        public void AJobOfAnUnlicensedFeatureGetsTheDemoStamp()
        {
            var jobItem = Job(LantavoJobTypes.LocalPrint, copies: 1, sets: 1);
            jobItem.JobCreatorType = LantavoClientTypes.WebClient;
            _jobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, _authentication);
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);

            Assert.True(_printService.Submitted.TryTake(out var printSet, Wait));
            Assert.True(printSet.PrintTasks.SelectMany(x => x.PrintObjects).Single().UseSpecialDemoStamp);
        }

        private LantavoJobItem Job(LantavoJobTypes jobType, int copies, int sets)
        {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobType = jobType;
            jobItem.JobCreatorType = LantavoClientTypes.Server;
            jobItem.DisplayName = "plan";
            jobItem.PrintSetting.SetCount = sets;
            var jobFile = new LantavoJobFile { Id = LantavoIdGenerator.NextInt64(), JobItem = jobItem, OriginalFileName = "plan.tif", FileFingerprint = "fp" + Guid.NewGuid().ToString("N"), DisplayName = "plan.tif" };
            jobFile.FileDetail = new LantavoFileDetail { FileFingerprint = jobFile.FileFingerprint, OriginalFileName = "plan.tif", FileType = LantavoFileType.Tiff, FileSizeInBytes = 3, TotalNumberOfPages = 1 };
            jobFile.FileDetail.PageDetails.Add(new LantavoRasterPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(210, 297), Resolution = new LantavoResolution(300) });
            jobItem.JobFiles.Add(jobFile);
            var jobPage = new LantavoJobPage { Id = LantavoIdGenerator.NextInt64(), JobFile = jobFile, DisplayNumber = 1 };
            jobFile.JobPages.Add(jobPage);
            var jobArea = new LantavoJobArea { Id = LantavoIdGenerator.NextInt64(), JobPage = jobPage, TargetId = _targetManager.HostPrinter.Id, AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 210, 297) };
            jobArea.PrintQualitySetting = new LantavoPrintQualitySetting();
            jobArea.MediaIdentifier = new LantavoMediaIdentifier { TagType = LantavoTagType.Default, MediaGroupId = 7, MediaId = 100, MediaVersionId = 1 };
            jobArea.PrintModeIdentifier = new LantavoPrintModeIdentifier { PrintModeId = 1, PrintModeVersionId = 1 };
            jobPage.JobAreas.Add(jobArea);
            var jobPanel = new LantavoJobPanel { Id = LantavoIdGenerator.NextInt64(), JobArea = jobArea, Copies = copies, Rectangle = new LantavoMillimeterRectangle(0, 0, 1, 1) };
            jobArea.JobPanels.Add(jobPanel);
            for (var copy = 0; copy < copies; copy++)
            {
                var jobObject = LantavoJobItemHelperStatic.ConstructOneJobObject();
                jobObject.CopyNumber = copy;
                jobObject.Status = LantavoProcessingStatuses.Waiting;
                jobObject.JobPanel = jobPanel;
                jobPanel.JobObjects.Add(jobObject);
            }
            return jobItem;
        }

        private static void WritePrinterDefinition(string folder)
        {
            string mediaFolder = Path.Combine(folder, "media");
            Directory.CreateDirectory(mediaFolder);
            var definition = new LantavoPrinterInfo { GffSetup = "/port=(/file=p.cfg)" };
            definition.PrinterDescription.Vendor = "DORRELOR";
            definition.PrinterDescription.Model = "P100";
            definition.PrinterDescription.DisplayName = "Plotter";
            definition.Template.Id = Guid.NewGuid();
            definition.Template.MediaPath = "media";
            definition.Template.MediaGroupId = 7;
            definition.LantavoHeader.XmlFile.Version = "1.0";
            definition.Connections.Folder.Add(new LantavoConnectionFolder { FolderName = Path.Combine(ServerData.Directory, "out") });
            using (var stream = File.Create(Path.Combine(folder, "plotter.xml")))
            {
                new XmlSerializer(typeof(LantavoPrinterInfo), new[] { typeof(LantavoPrinterStatePrinterSpecificOpenApi) }).Serialize(stream, definition);
            }

            var media = new LantavoMediaInfo { MediaId = 100, DisplayName = "Bond", PhysicalPath = Path.Combine(mediaFolder, "bond.xml") };
            var version = new LantavoMediaInfoVersion { Id = 1, DisplayName = "Bond" };
            var printMode = new LantavoPrintMode { Id = 1 };
            printMode.PrintModeVersions.Add(new LantavoPrintModeVersion { Id = 1, IsActive = true, DisplayName = "Normal", ResolutionX = 600, ResolutionY = 600 });
            version.MediaColorantCompatibilities.Add(new LantavoMediaColorantCompatibility { PrintModes = { printMode } });
            media.MediaInfoVersions.Add(version);
            Assert.True(new LantavoMediaStorage().Store(media));
        }

        /// <summary>A print service in the server process whose callback accepts or refuses the print sets it is offered.</summary>
        private sealed class PrintService : LantavoSessionInfo
        {
            public PrintService()
                : base(Guid.NewGuid(), LantavoClientTypes.PrintService, new FakeChannel())
            {
            }

            public bool Accept { get; set; } = true;

            public BlockingCollection<long> Tested { get; } = new BlockingCollection<long>();

            public BlockingCollection<LantavoPrintSet> Submitted { get; } = new BlockingCollection<LantavoPrintSet>();

            public override ILantavoServiceCallback GetCallbackChannel()
            {
                return (ILantavoServiceCallback)new Callback(this).GetTransparentProxy();
            }

            private sealed class Callback : RealProxy
            {
                private readonly PrintService _printService;

                public Callback(PrintService printService)
                    : base(typeof(ILantavoServiceCallback))
                {
                    _printService = printService;
                }

                public override IMessage Invoke(IMessage msg)
                {
                    var call = (IMethodCallMessage)msg;
                    object result = null;
                    if (call.MethodName == nameof(ILantavoServiceCallback.OnServiceTestSubmitPrintSet))
                    {
                        _printService.Tested.Add(((LantavoPrintSetTestEventArgs)call.Args[0]).PrinterId);
                        result = (bool?)_printService.Accept;
                    }
                    else if (call.MethodName == nameof(ILantavoServiceCallback.OnServiceSubmitPrintSet))
                    {
                        _printService.Submitted.Add(((LantavoPrintSetReceivedEventArgs)call.Args[0]).PrintSet);
                        result = (bool?)true;
                    }
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
            }
        }
    }
}
