namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.AccountingLogModel;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The accounting log manager with the real session, setting, tag and tier managers and the server's licence manager
    /// (which licenses nothing: no job accounting, no PostScript); the job manager, the host printer, the media and the
    /// users are faked.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class AccountingLogManagerTests : IDisposable
    {
        private static readonly string Month = DateTime.Now.ToString("MMM", CultureInfo.InvariantCulture) + (DateTime.Now.Year % 100);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoTagManager _tags;
        private readonly LantavoAccountingTierEntryManager _tiers;
        private readonly InterfaceFake<ILantavoJobManager> _jobs = new InterfaceFake<ILantavoJobManager>();
        private readonly List<LantavoAccountingLogManager> _managers = new List<LantavoAccountingLogManager>();
        private readonly LantavoInstalledPrinter _printer = new LantavoInstalledPrinter
        {
            Id = 7, IsMetric = true, PrinterDescription = new LantavoPrinterDescription { DisplayName = "Plotter/1", SupportsColor = true },
        };

        public AccountingLogManagerTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            Directory.CreateDirectory(_settingManager.ServerSetting.AccountingLogDirectory);
            _tags = new LantavoTagManager(_sessionManager, _settingManager);
            _tags.Initialize();
            _tiers = new LantavoAccountingTierEntryManager(_sessionManager, _settingManager);
            _tiers.Initialize();
            _printer.PrinterStateInfo.ProductInfo.SerialNumber = "SN42";
            _printer.PrinterStateInfo.MediaSizes.MediaSizes.Add(new LantavoMediaSize { Id = 3, X = 914.4 });
            _printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi();
            Counter.SupportedCounters = LantavoOpenApiCapableCounter.CounterA | LantavoOpenApiCapableCounter.CounterB;
            Counter.CounterA.Value = 100;
            Counter.CounterA.UnitInfo = new LantavoOpenApiCounterUnitInfo { AccountingLogString = "m2" };
            Counter.CounterB.UnitInfo = new LantavoOpenApiCounterUnitInfo { AccountingLogString = "m" };
        }

        private LantavoOpenApiCounters Counter => _printer.PrinterStateInfo.PrinterSpecific.PrinterStatePrinterSpecificOpenApi.Counter;

        private string Logs => _settingManager.ServerSetting.AccountingLogDirectory;

        public void Dispose()
        {
            _managers.ForEach(x => x.Dispose());
            _tiers.Dispose();
            _tags.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        private LantavoAccountingLogManager Start()
        {
            var media = new LantavoMediaInfoSubset { DisplayName = "Bond 80", SystemTagIds = { 4 } };
            media.PrintModeSubsets.Add(new LantavoPrintModeSubset { PrintingResolution = new LantavoResolution(600) });
            var users = new InterfaceFake<ILantavoUserAccountingProvider>().Answer(nameof(ILantavoUserAccountingProvider.GetUserBySid), _ => new LantavoUser { DisplayName = "anna" });
            var manager = new LantavoAccountingLogManager(users.Object, _tags,
                new InterfaceFake<ILantavoMediaInfoSubsetProvider>().Answer("GetMediaInfoSubsetsForTarget", _ => new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(new ObservableCollection<LantavoMediaInfoSubset> { media })).Object,
                new InterfaceFake<ILantavoPageSizeProvider>().Object, _jobs.Object,
                new InterfaceFake<ILantavoTargetProvider>().Answer("get_HostPrinter", _ => _printer).Object,
                Empty<ILantavoListEntryProvider<LantavoMailboxInfo>, LantavoMailboxInfo>(), _settingManager, new LantavoLicenseManager(),
                Empty<ILantavoStampPresetProvider, LantavoStampPreset>(), Empty<ILantavoHotFolderPresetProvider, LantavoHotFolderPreset>(),
                Empty<ILantavoEmailPrintPresetProvider, LantavoEmailPrintPreset>(), _tiers, _sessionManager);
            _managers.Add(manager);
            manager.Initialize();
            return manager;
        }

        private static T Empty<T, TEntry>()
            where T : class
        {
            var none = new ReadOnlyObservableCollection<TEntry>(new ObservableCollection<TEntry>());
            return new InterfaceFake<T>().Answer("get_ActiveListEntries", _ => none).Object;
        }

        [Fact]
        public void APrintedObjectOfAJobLeavingThePendingQueueIsNotLoggedWithoutTheAccountingLicence()
        {
            LantavoAccountingLogManager manager = Start();
            string file = Path.Combine(Logs, "ColorLog-" + Month + ".Log");
            Assert.True(File.Exists(file));

            LantavoJobItem job = PrintedJob();
            _jobs.Answer(nameof(ILantavoJobManager.GetJobItem), _ => job);
            var removed = (EventHandler<NotifyCollectionChangedEventArgs>)_jobs.Calls.ToArray().Single(x => x.name == "add_PendingJobsCollectionChanged").args[0];
            removed(_jobs.Object, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new LantavoJobItemSubset(job), 0));

            Thread.Sleep(2000);
            Assert.Empty(File.ReadAllLines(file));
            Assert.DoesNotContain(manager.GetAccumulatedAccountingTierInfos(), x => x.Area > 0);
        }

        [Fact]
        public void TheRawArchiveFromADateHoldsTheLogsFromItsMonthOnAndTheStatInfoAndIsNamedAfterThePrinter()
        {
            LantavoAccountingLogManager manager = Start();
            File.WriteAllText(Path.Combine(Logs, "MonoLog-Jan20.Log"), "old");
            File.WriteAllText(Path.Combine(Logs, "MeterJan20.Log"), "old");

            string zip = manager.RetrieveRawLogFileArchive(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(
                    new[] { "ColorLog-" + Month + ".Log", "Meter" + Month + ".Log", "Months.dat", Path.Combine("StatInfo", "IPSUnattend.dat") },
                    archive.Entries.Select(x => x.FullName).OrderBy(x => x, StringComparer.Ordinal));
            }

            Assert.Equal("Accounting SN42 Plotter_1 2024-03-05-14-07.zip", manager.AccountingArchiveName(new DateTime(2024, 3, 5, 14, 7, 0)));
        }

        [Fact]
        public void TheMeterLogGetsALineWithTheCountersAtEachStartAndTheUnattendFileFollowsTheHostPrinter()
        {
            Start().Dispose();
            Counter.CounterA.Value = 150;
            Start();

            string[] lines = File.ReadAllLines(Path.Combine(Logs, "Meter" + Month + ".Log"));
            Assert.Equal(new[] { "\"100\",\"m2\",\"0\",\"m\",\"0\",\"1\",\"1\"", "\"150\",\"m2\",\"0\",\"m\",\"0\",\"1\",\"1\"" }, lines.Select(x => string.Join(",", x.Split(',').Skip(1).Take(7))));
            Assert.All(lines, x => Assert.EndsWith(",\"0\",\"0\",\"\",\"0\",\"0\",\"\",\"0\",\"0\",\"\",\"0\",\"0\",\"\",\"0\",\"0\",\"\"", x));
            string unattend = File.ReadAllText(Path.Combine(Logs, "StatInfo", "IPSUnattend.dat"));
            Assert.Contains("PScript=false", unattend);
            Assert.Contains("CounterATotal=150", unattend);
            Assert.Contains("SerialNumber=SN42", unattend);
        }

        /// <summary>A job of one page whose one object was printed in black on the host printer.</summary>
        private LantavoJobItem PrintedJob()
        {
            var job = new LantavoJobItem { Id = 17, JobType = LantavoJobTypes.PrintMono, LastSubmittedAt = new DateTime(2024, 3, 10, 9, 0, 0), DisplayName = "Job 17" };
            job.AccountingSetting.UserSid = "S-1";
            job.AccountingSetting.AccountingValues.Add(new LantavoJobAccountingValue { TagId = 1, Value = "P-9" });
            job.AccountingSetting.AccountingValues.Add(new LantavoJobAccountingValue { TagId = 2, Value = "Plans" });
            var detail = new LantavoFileDetail();
            detail.PageDetails.Add(new LantavoRasterPageDetail { PageIndex = 0, SizePixel = new LantavoPixelSize(8500, 11000), Resolution = new LantavoResolution(300) });
            var file = new LantavoJobFile { JobItem = job, DisplayName = "plan.pdf", FileDetail = detail };
            var page = new LantavoJobPage { JobFile = file };
            var area = new LantavoJobArea { JobPage = page, UsedTargetId = 7, PrintQualitySetting = new LantavoPrintQualitySetting { ColorMode = LantavoColorMode.Monochrome } };
            area.Finishing.Folding = new LantavoFoldingPreset();
            var panel = new LantavoJobPanel { JobArea = area, ScaledAbsoluteOutputRectangle = new LantavoMillimeterRectangle(0, 0, 500, 1000) };
            var printed = new LantavoJobObject
            {
                JobPanel = panel, Status = LantavoProcessingStatuses.Printed, PrintTaskId = 1, AttachedTargetId = 7, UsedFeederMediaSizeId = 3,
                UsedMonochromeColorant = LantavoColorantColor.Black, FinishedAt = new DateTime(2024, 3, 10, 9, 30, 0),
            };
            printed.CostTrackingData.PlaneCoverages.Add(new LantavoPlaneCoverage { PlaneColor = LantavoColorantColor.Black, Coverage = 0.25 });
            panel.JobObjects.Add(printed);
            area.JobPanels.Add(panel);
            page.JobAreas.Add(area);
            file.JobPages.Add(page);
            job.JobFiles.Add(file);
            return job;
        }
    }
}
