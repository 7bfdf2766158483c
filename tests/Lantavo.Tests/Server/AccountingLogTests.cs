/*
 * Tests the tier accounting in the print accounting base class over a folder of accounting logs.
 * TierLog exposes the protected setup and the accounting call. Its Open sets the working and
 * StatInfo directories, reads the accumulated tiers and only then marks the log initialized. The
 * constructor resets the server data and brings up the session, setting and tier entry managers in
 * that order; Dispose takes them down in reverse. Line writes rows in the quoted comma separated
 * form the reader parses.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    [Collection(ServerData.Collection)]
    public sealed class AccountingLogTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoAccountingTierEntryManager _tiers;
        private readonly string _logs;

        public AccountingLogTests()
        {
            // ServerData.Reset returns the base folder of the server data, and the accounting logs
            // go into its "Accounting" subfolder.
            _logs = Path.Combine(ServerData.Reset(), "Accounting");
            Directory.CreateDirectory(_logs);
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            _tiers = new LantavoAccountingTierEntryManager(_sessionManager, _settingManager);
            _tiers.Initialize();
        }

        public void Dispose()
        {
            _tiers.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void TheLoggedJobsOfEachMonthLandInTheTierOfTheirColourAndCoverage()
        {
            // The file is named for March but one row finished in April. The months with data
            // therefore come out as March and April, taken from the rows' finish dates.
            File.WriteAllLines(Path.Combine(_logs, "MonoLog-Mar24.Log"), new[]
            {
                Line("2.0000000", "03/10/24 09:30:00", "5.00000", "M", "MONO"),
                Line("1.5000000", "03/11/24 10:00:00", "30.00000", "M", "COLOR"),
                Line("107.6390000", "03/12/24 11:00:00", "120.00000", "E", "COLOR"),
                Line("0.5000000", "03/31/24 23:00:00", "50.00000", "M", "CYAN"),
                Line("1.0000000", "04/02/24 08:00:00", "10.00000", "M", "MONO"),
            });
            // A meter log in the same folder does not stop the accounting files from being read.
            File.WriteAllText(Path.Combine(_logs, "Meter-Mar24.Log"), "not an accounting file");
            var client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
            _sessionManager.LogOn(client);

            using (var log = new TierLog(_tiers, _sessionManager))
            {
                // Before Open has set Initialized, the query throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => log.GetMonthsWithData());
                log.Open(_logs);

                Assert.Equal(new[] { new DateTime(2024, 3, 1), new DateTime(2024, 4, 1) }, log.GetMonthsWithData());
                // March sorts each row by colour and coverage. Mono 2.0 goes to BW Line. Colour
                // 1.5 at coverage 30 goes to Low Density. The colour row with unit E and area
                // 107.639 is counted as 10 in High Density. Cyan 0.5 at coverage 50 goes to Cyan
                // High Density. The April row is not counted in March.
                Assert.Equal(
                    new[] { "BW Line 2", "BW High Density 0", "Color Line 0", "Color Low Density 1.5", "Color High Density 10", "Cyan Line 0", "Cyan High Density 0.5" },
                    Areas(log.GetAccountingTierInfo(new DateTime(2024, 3, 15))));
                // The accumulated BW Line adds both months: 2 in March plus 1 in April gives 3.
                Assert.Equal("BW Line 3", Areas(log.GetAccumulatedAccountingTierInfos()).First());
                // Seven tier entries, matching the seven March areas listed above.
                Assert.Equal(7, log.GetAccountingTierEntries(true).Count());

                // A job accounted while running adds to its month and to the totals.
                log.Account(new LantavoPrintAccountingDataEntry { JobType = LantavoJobTypes.PrintMono, Area = 1, CoverageTotal = 5, MonochromeColorant = LantavoColorantColor.Black, FinishedAt = new DateTime(2024, 3, 20) });
                Assert.Equal("BW Line 3", Areas(log.GetAccountingTierInfo(new DateTime(2024, 3, 1))).First());
                Assert.Equal("BW Line 4", Areas(log.GetAccumulatedAccountingTierInfos()).First());

                // Clears the client's change flags, so the check below sees only what applying the
                // tiers raised.
                client.RetrieveAndResetChanges();
                // With the black boundaries moved to 40 and 60, the colour row at coverage 30
                // moves from Low Density to Line. The row at coverage 120 stays in High Density.
                Assert.True(log.ApplyTierChanges(new LantavoAccountingTiersChanges { BoundaryChanges = { AccountingTierTests.Boundaries(true, LantavoColorantColor.Black, 40, 60) } }));
                // Applying tier changes flags AccountingTierInfo for the logged-on monitor client.
                Assert.True(client.RetrieveAndResetChanges().HasFlag(LantavoChanges.AccountingTierInfo));
                Assert.Equal(
                    new[] { "Color Line 1.5", "Color Low Density 0", "Color High Density 10" },
                    Areas(log.GetAccountingTierInfo(new DateTime(2024, 3, 1))).Where(x => x.StartsWith("Color", StringComparison.Ordinal)));

                // The reset data starts with the tier EULA not approved, and approving it reports
                // true.
                Assert.False(log.IsAccountingTierEulaApproved());
                Assert.True(log.ApproveAccountingTierEula());
            }
        }

        [Fact]
        public void AFileWithABadRowLeavesNoTierData()
        {
            // One unreadable area value in the file leaves no months and no tier data, even for
            // the file's valid row.
            File.WriteAllLines(Path.Combine(_logs, "ColorLog-May24.Log"), new[]
            {
                Line("2.0000000", "05/10/24 09:30:00", "5.00000", "M", "MONO"),
                Line("two", "05/11/24 09:30:00", "5.00000", "M", "MONO"),
            });

            using (var log = new TierLog(_tiers, _sessionManager))
            {
                log.Open(_logs);
                Assert.Empty(log.GetMonthsWithData());
                Assert.Empty(log.GetAccountingTierInfo(new DateTime(2024, 5, 1)));
            }
        }

        /// <summary>A line as the accounting log manager writes it for a printed job, every field quoted.</summary>
        private static string Line(string area, string finishedAt, string coverageTotal, string unit, string colour)
        {
            // Counting from 0, area is field 15, finish time 22, coverage total 27, unit 33 and
            // colour 34, out of 37 fields in all.
            var fields = new List<string> { "17", "1", "1", "1", "1", "jdoe", "0017", "plan", "plan.pdf", "8500", "11000", "300", "21600", "27900", "600" };
            fields.AddRange(new[] { area, "Plain", "0", "0", "36.00", "A0", "03/10/24 09:00:00", finishedAt, "0.00000", "0.00000", "0.00000", "0.00000", coverageTotal });
            fields.AddRange(new[] { "0", "1", "P", "Line", "Normal", unit, colour, "HotFolder", "" });
            return string.Join(",", fields.Select(x => "\"" + x + "\""));
        }

        private static IEnumerable<string> Areas(IEnumerable<LantavoAccountingTierInfo> infos)
        {
            // Rounding to 6 digits keeps floating point remainders out of the string comparison.
            return infos.Select(x => $"{x.TierEntry.DisplayName} {Math.Round(x.Area, 6)}").ToArray();
        }

        /// <summary>The print accounting base over a folder of logs, as the accounting log manager opens it.</summary>
        private sealed class TierLog : LantavoAccountingLogManagerPrintBase
        {
            /// <summary>
            /// NoUsers throws NotSupportedException from every member it has.
            /// </summary>
            public TierLog(ILantavoAccountingTierEntryManager tiers, ILantavoSessionManager sessionManager)
                : base(new NoUsers(), tiers, sessionManager)
            {
            }

            public void Open(string directory)
            {
                // Both directories are set before UpdateAccumulatedTierInfo reads the logs.
                // Initialized is set last, so queries are refused until the read is done.
                WorkingDirectory = directory;
                StatInfoDirectory = Path.Combine(directory, STAT_INFO_NAME);
                Directory.CreateDirectory(StatInfoDirectory);
                UpdateAccumulatedTierInfo();
                Initialized = true;
            }

            public void Account(params LantavoPrintAccountingDataEntry[] entries)
            {
                // Feeds the entries through the same update used for jobs accounted while the
                // server runs.
                UpdateAccountingTierInfo(entries);
            }

            /// <summary>
            /// Every mailbox id maps to LantavoMailboxGroup.None.
            /// </summary>
            protected override LantavoMailboxGroup GetMailboxGroup(int mailboxId)
            {
                return LantavoMailboxGroup.None;
            }
        }

        private sealed class NoUsers : ILantavoUserAccountingProvider
        {
            public LantavoMasterSecretServerProvider MasterSecretServerProvider => throw new NotSupportedException();

            public System.Collections.Generic.IEnumerable<LantavoAccountingTag> Tags => throw new NotSupportedException();

            public LantavoUser GetUserBySid(string sid)
            {
                throw new NotSupportedException();
            }
        }
    }
}
