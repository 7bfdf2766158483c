/*
 * Checks the engine job manager together with the job manager in a started server. A job stored
 * for the host printer is turned into a print set and offered to the print service session, whose
 * callback answers the offer. The constructor sets up the host printer, logs the print service on,
 * waits until the printer is available, and installs a roll feeder whose media size and width the
 * print objects must carry. Job builds a job item down to one job object per copy. The callback is
 * a transparent proxy that records test offers and submissions in blocking collections the tests
 * wait on.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The engine job manager over the job manager as the server's start joins them, with the host printer of the shipped
    /// folder printer definition: a job submitted for the host printer becomes a print set that goes to the print service
    /// serving the printer (a client session in the server process).
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class EngineJobManagerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for waits on the server's background work; each wait ends as soon as its
        /// condition holds.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly StartedServer _server = new StartedServer();
        private readonly PrintService _printService = new PrintService();
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoEngineJobManager _engineJobManager;
        /// <summary>
        /// Every test stores its jobs under this one session authentication.
        /// </summary>
        private readonly LantavoSessionAuthenticationInfo _authentication = new LantavoSessionAuthenticationInfo(new LantavoUser { Sid = "S-1", DisplayName = "anna" });

        public EngineJobManagerTests()
        {
            _targetManager = _server.Get<ILantavoTargetManager>();
            _jobManager = _server.Get<ILantavoJobManager>();
            _engineJobManager = _server.Get<ILantavoEngineJobManager>();
            // Set before the print service logs on; the availability wait below reads HostPrinter.
            _targetManager.InitializeHostPrinter("FolderPrinter", null);

            // The print service logs on and takes the host printer; it reports a 914 mm roll of the bond.
            _server.Get<ILantavoSessionManager>().LogOn(_printService);
            // Availability is polled rather than assumed right after log-on.
            Assert.True(SpinWait.SpinUntil(() => _targetManager.HostPrinter.IsAvailable, Wait));
            // Assigned after the availability wait. The first test relies on it for media size id
            // 3 and roll width 914 on every print object.
            _targetManager.HostPrinter.PrinterStateInfo.Feeders = new List<LantavoFeeder>
            {
                new LantavoFeeder
                {
                    Type = LantavoFeederType.Roll,
                    Installed = new LantavoFeederInstalled { Installed = true },
                    LoadedMedia = new LantavoLoadedMedia { MediaSize = new LantavoMediaSize { Id = 3, X = 914 }, MediaIdBidi = new LantavoMediaIdBidi { MediaId = "1" } },
                },
            };
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ASubmittedJobReachesThePrintServiceAfterTheIdleNoticeAsAPrintSetInSendingToThePrinter()
        {
            // Two copies give two job objects, and the print set must carry both.
            var jobItem = Job(LantavoJobTypes.Internal, copies: 2, sets: 1);
            _jobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, _authentication);
            // This is the printer's idle notice, which makes the engine take the queued job.
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);

            Assert.True(_printService.Submitted.TryTake(out var printSet, Wait));
            Assert.Equal((jobItem.Id, _targetManager.HostPrinter.Id), (printSet.JobId, printSet.PrinterId));
            var printObjects = printSet.PrintTasks.SelectMany(x => x.PrintObjects).ToList();
            // Sorted by copy number, the order in which the print set is expected to list its
            // objects.
            var jobObjects = _jobManager.GetJobItem(jobItem.Id).AllJobObjects().OrderBy(x => x.CopyNumber).ToList();
            Assert.Equal(jobObjects.Select(x => x.Id), printObjects.Select(x => x.Id));
            // An internal job gets no demo stamp.
            Assert.All(printObjects, x => Assert.Equal((3L, 914d, false), (x.MediaSizeId, x.RollWidth, x.UseSpecialDemoStamp)));
            // Status changes after the submission is seen, so it is polled until every object is
            // in sending to the printer.
            Assert.True(SpinWait.SpinUntil(() => _jobManager.GetJobItem(jobItem.Id).AllJobObjects().All(x => x.Status == LantavoProcessingStatuses.InSendingToPrinter), Wait));
        }

        [Fact]
        public void APrintServiceThatRefusesLeavesTheObjectsWaitingAndWithoutPrintServiceTheyAreInterrupted()
        {
            // The callback answers the test offer with false, so the set is never submitted.
            _printService.Accept = false;
            var refused = Job(LantavoJobTypes.Internal, copies: 1, sets: 1);
            _jobManager.StoreSubmittedJobItem(refused, LantavoSubmissionMode.SubmitToQueue, _authentication);
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);

            // The refusal arrives through a test offer, after which the objects return to waiting
            // to be transferred.
            Assert.True(_printService.Tested.TryTake(out _, Wait));
            Assert.True(SpinWait.SpinUntil(() => _jobManager.GetJobItem(refused.Id).AllJobObjects().All(x => x.Status == LantavoProcessingStatuses.StatusWaitingToBeTransferred), Wait));
            Assert.Equal(0, _printService.Submitted.Count);

            // The printer's print service is gone: the queued set is interrupted when it is sent.
            _targetManager.HostPrinter.PrintServiceId = Guid.NewGuid();
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);
            Assert.True(SpinWait.SpinUntil(() => _jobManager.GetJobItem(refused.Id).AllJobObjects().All(x => x.Status == LantavoProcessingStatuses.StatusInterrupted), Wait));
        }

        [Fact]
        public void AJobOfAnUnlicensedFeatureGetsTheDemoStamp()
        {
            // A local print job created by the web client counts as an unlicensed feature, so its
            // single print object gets the demo stamp.
            var jobItem = Job(LantavoJobTypes.LocalPrint, copies: 1, sets: 1);
            jobItem.JobCreatorType = LantavoClientTypes.WebClient;
            _jobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, _authentication);
            _engineJobManager.RequestJobForPrinter(_targetManager.HostPrinter.Id);

            Assert.True(_printService.Submitted.TryTake(out var printSet, Wait));
            Assert.True(printSet.PrintTasks.SelectMany(x => x.PrintObjects).Single().UseSpecialDemoStamp);
        }

        /// <summary>
        /// Builds the smallest job tree the tests use. It has one TIFF file with a single 210 by
        /// 297 mm, 300 dpi page. It also has one area on the host printer with media and print mode
        /// ids, one panel, and one Waiting job object per copy.
        /// </summary>
        private LantavoJobItem Job(LantavoJobTypes jobType, int copies, int sets)
        {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobType = jobType;
            jobItem.JobCreatorType = LantavoClientTypes.Server;
            jobItem.AccountingSetting.UserSid = "-1";
            jobItem.DisplayName = "plan";
            jobItem.PrintSetting.SetCount = sets;
            // A fresh GUID keeps the file fingerprint of each job distinct.
            var jobFile = new LantavoJobFile { Id = LantavoIdGenerator.NextInt64(), JobItem = jobItem, OriginalFileName = "plan.tif", FileFingerprint = "fp" + Guid.NewGuid().ToString("N"), DisplayName = "plan.tif" };
            jobFile.FileDetail = new LantavoFileDetail { FileFingerprint = jobFile.FileFingerprint, OriginalFileName = "plan.tif", FileType = LantavoFileType.Tiff, FileSizeInBytes = 3, TotalNumberOfPages = 1 };
            jobFile.FileDetail.PageDetails.Add(new LantavoRasterPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(210, 297), Resolution = new LantavoResolution(300) });
            jobItem.JobFiles.Add(jobFile);
            var jobPage = new LantavoJobPage { Id = LantavoIdGenerator.NextInt64(), JobFile = jobFile, DisplayNumber = 1 };
            jobFile.JobPages.Add(jobPage);
            var jobArea = new LantavoJobArea { Id = LantavoIdGenerator.NextInt64(), JobPage = jobPage, TargetId = _targetManager.HostPrinter.Id, AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 210, 297) };
            jobArea.PrintQualitySetting = new LantavoPrintQualitySetting();
            jobArea.MediaIdentifier = new LantavoMediaIdentifier { TagType = LantavoTagType.Default, MediaGroupId = 1, MediaId = 1, MediaVersionId = 1 };
            jobArea.PrintModeIdentifier = new LantavoPrintModeIdentifier { PrintModeId = 1, PrintModeVersionId = 1 };
            jobPage.JobAreas.Add(jobArea);
            // copies sets the panel's Copies and also drives how many job objects the loop below
            // creates.
            var jobPanel = new LantavoJobPanel { Id = LantavoIdGenerator.NextInt64(), JobArea = jobArea, Copies = copies, Rectangle = new LantavoMillimeterRectangle(0, 0, 1, 1) };
            jobArea.JobPanels.Add(jobPanel);
            for (var copy = 0; copy < copies; copy++)
            {
                var jobObject = LantavoJobItemHelperStatic.ConstructOneJobObject();
                // Copy numbers start at 0; the first test orders the objects by them.
                jobObject.CopyNumber = copy;
                jobObject.Status = LantavoProcessingStatuses.Waiting;
                jobObject.JobPanel = jobPanel;
                jobPanel.JobObjects.Add(jobObject);
            }
            return jobItem;
        }

        /// <summary>A print service in the server process whose callback accepts or refuses the print sets it is offered.</summary>
        private sealed class PrintService : LantavoSessionInfo
        {
            public PrintService()
                : base(Guid.NewGuid(), LantavoClientTypes.PrintService, new FakeChannel())
            {
            }

            /// <summary>
            /// Read by the callback for each test offer; a test sets it before storing its job.
            /// </summary>
            public bool Accept { get; set; } = true;

            /// <summary>
            /// Printer ids of the test offers, in arrival order.
            /// </summary>
            public BlockingCollection<long> Tested { get; } = new BlockingCollection<long>();

            public BlockingCollection<LantavoPrintSet> Submitted { get; } = new BlockingCollection<LantavoPrintSet>();

            /// <summary>
            /// Each call returns a new transparent proxy over the callback interface, and every
            /// call on it lands in Invoke below.
            /// </summary>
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

                /// <summary>
                /// Only the test offer and the submission are handled; any other callback method
                /// gets a null result. Each answer is returned as a nullable bool.
                /// </summary>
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
                    // The reply carries the result, no out arguments and the call's context back
                    // through the proxy.
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
            }
        }
    }
}
