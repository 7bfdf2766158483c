/*
 * Starts a server, sets its host printer from the folder printer definition and tests the
 * accounting log manager through the server's accounting log directory. One test builds the raw
 * log archive and the archive name. The other feeds counter reports through the target manager and
 * fires the private hourly meter timer by reflection. Each fire appends one meter line and updates
 * the StatInfo unattend file. The server is disposed after each test.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Reflection;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The accounting log manager as the server's start creates and starts it, with the host printer of the shipped
    /// folder printer definition. (That a printed job is not logged without the licence is part of the print path test.)
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class AccountingLogManagerTests : IDisposable
    {
        /// <summary>
        /// The current month as the log file names use it. For March 2024 this gives "Mar24": the
        /// invariant abbreviation plus the year modulo 100.
        /// </summary>
        private static readonly string Month = DateTime.Now.ToString("MMM", CultureInfo.InvariantCulture) + (DateTime.Now.Year % 100);
        private readonly StartedServer _server = new StartedServer();
        private readonly ILantavoAccountingLogManager _manager;

        public AccountingLogManagerTests()
        {
            _server.Get<ILantavoTargetManager>().InitializeHostPrinter("FolderPrinter", null);
            _manager = _server.Get<ILantavoAccountingLogManager>();
        }

        private string Logs => _server.Setting.AccountingLogDirectory;

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void TheRawArchiveFromADateHoldsTheLogsFromItsMonthOnAndTheStatInfoAndIsNamedAfterThePrinter()
        {
            // Logs from an older month, and the meter log, must stay out of the archive.
            File.WriteAllText(Path.Combine(Logs, "MonoLog-Jan20.Log"), "old");
            File.WriteAllText(Path.Combine(Logs, "MeterJan20.Log"), "old");

            // Starting from the first of the current month, the archive holds this month's
            // MonoLog, Months.dat and StatInfo/IPSUnattend.dat.
            string zip = _manager.RetrieveRawLogFileArchive(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(
                    new[] { "MonoLog-" + Month + ".Log", "Months.dat", Path.Combine("StatInfo", "IPSUnattend.dat") },
                    archive.Entries.Select(x => x.FullName).OrderBy(x => x, StringComparer.Ordinal));
            }

            // The name ends with the host printer's name and the time as
            // year-month-day-hour-minute: 5 March 2024 14:07 gives "2024-03-05-14-07".
            Assert.EndsWith(" Folder printer 2024-03-05-14-07.zip", _manager.AccountingArchiveName(new DateTime(2024, 3, 5, 14, 7, 0)));
        }

        [Fact]
        public void TheMeterLogGetsALineWithTheHostPrintersCountersEachHourAndTheUnattendFileFollowsThem()
        {
            // Each timer fire writes the counter value reported last, so the report of 100 is
            // logged before 150 is reported.
            Report(100);
            HourPasses();
            Report(150);
            HourPasses();

            string[] lines = File.ReadAllLines(Path.Combine(Logs, "Meter" + Month + ".Log"));
            // Fields 2 and 3 of each meter line are the counter value and the unit's accounting
            // string.
            Assert.Equal(new[] { "\"100\",\"m2\"", "\"150\",\"m2\"" }, lines.Select(x => string.Join(",", x.Split(',').Skip(1).Take(2))));
            string unattend = File.ReadAllText(Path.Combine(Logs, "StatInfo", "IPSUnattend.dat"));
            Assert.Contains("PScript=false", unattend);
            // The unattend file carries the latest total, 150, not the first one.
            Assert.Contains("CounterATotal=150", unattend);
        }

        /// <summary>The print service reports the host printer's counter A.</summary>
        private void Report(long value)
        {
            var targets = _server.Get<ILantavoTargetManager>();
            // Only counter A is marked as supported, with "m2" as its accounting log unit.
            var counter = new LantavoOpenApiCounters { SupportedCounters = LantavoOpenApiCapableCounter.CounterA };
            counter.CounterA.Value = value;
            counter.CounterA.UnitInfo = new LantavoOpenApiCounterUnitInfo { AccountingLogString = "m2" };
            var report = new LantavoPrinterStateInfo();
            report.PrinterSpecific.PrinterStatePrinterSpecificOpenApi = new LantavoPrinterStatePrinterSpecificOpenApi { Counter = counter };
            // The report is sent for the host printer's id as if it came from the print service.
            targets.UpdatePrinterStateInfo(report, targets.HostPrinter.Id, LantavoClientTypes.PrintService);
        }

        /// <summary>The meter log's hourly timer elapses.</summary>
        private void HourPasses()
        {
            // Calls the private timer callback with a null state so the test does not wait an
            // hour. The lookup by name fails if the method is renamed.
            typeof(LantavoAccountingLogManager).GetMethod("MeterLogTimerCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_manager, new object[] { null });
        }
    }
}
