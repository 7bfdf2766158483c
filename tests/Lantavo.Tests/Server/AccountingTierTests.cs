/*
 * Checks the accounting tier manager against server data that is reset for each test. Start builds
 * and initializes a manager over the shared session and setting managers, and Describe reads back
 * its active tiers. The first test runs two managers one after the other over the same database
 * directory, which shows that tier changes and the approval flag outlast a restart. The collection
 * attribute keeps these tests from running in parallel with other tests in the same collection,
 * because the constructor resets the shared server data.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    [Collection(ServerData.Collection)]
    public sealed class AccountingTierTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;

        /// <summary>
        /// ServerData.Reset runs before the session manager is initialized, so each test starts
        /// from fresh data. The setting manager is built last, from the initialized session
        /// manager.
        /// </summary>
        public AccountingTierTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
        }

        /// <summary>
        /// Disposes in reverse order of creation, so the setting manager, which was built from the
        /// session manager, goes first.
        /// </summary>
        public void Dispose()
        {
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void FirstStartWritesTheSystemTiersAndARestartReadsBackTheChangedTiersAndTheEula()
        {
            string[] changed;
            using (var tiers = Start())
            {
                // A first start gives seven system tiers in three groups: black/white black,
                // colour and black/white cyan. Within each group the coverage ranges meet end to
                // end, for example 0-10, 10-50 and 50-400 for colour.
                Assert.Equal(
                    new[]
                    {
                        "1 BW Line False Black 0-10 System", "2 BW High Density False Black 10-100 System",
                        "3 Color Line True Black 0-10 System", "4 Color Low Density True Black 10-50 System",
                        "5 Color High Density True Black 50-400 System", "6 Cyan Line False Cyan 0-10 System",
                        "7 Cyan High Density False Cyan 10-100 System",
                    },
                    Describe(tiers));
                Assert.False(tiers.EulaApproved);

                // Counts TiersChanged raises to show that one ApplyTierChanges call raises the
                // event once, even though it carries both a name change and a boundary change.
                int raised = 0;
                tiers.TiersChanged += (s, e) => raised++;
                var changes = new LantavoAccountingTiersChanges();
                changes.NameChanges.Add(new LantavoAccountingTiersNameChanges { Id = 3, DisplayName = "Colour lines" });
                // Two boundaries for the colour group give three ranges, 0-20, 20-60 and 60-400.
                // The group's lower start and its upper maximum are kept.
                changes.BoundaryChanges.Add(new LantavoAccountingTiersBoundaryChanges { IsColor = true, Boundaries = { 20, 60 } });
                Assert.True(tiers.ApplyTierChanges(changes));
                Assert.Equal(1, raised);
                // A successful apply is expected to write accounting_tiers.xml into the database
                // directory, and the second start below reads it back.
                Assert.Contains(Directory.GetFiles(_settingManager.ServerSetting.DatabaseDirectory), x => x.EndsWith("accounting_tiers.xml", StringComparison.Ordinal));

                // The system tiers stay as they were, inactive; user copies carry the changes.
                Assert.All(tiers.Presets.Where(x => x.TagType == LantavoTagType.System), x => Assert.False(x.IsActive));
                // Kept for the restart check. The comparison below strips the leading id, so only
                // names, flags, colorants, ranges and tag types are checked.
                changed = Describe(tiers);
                Assert.Equal(
                    new[] { "Colour lines True Black 0-20 User", "Color Low Density True Black 20-60 User", "Color High Density True Black 60-400 User" },
                    changed.Where(x => x.Contains(" True Black")).Select(x => x.Substring(x.IndexOf(' ') + 1)));
                // Set while the first manager is alive, so the second start can show that the
                // approval flag was stored.
                tiers.EulaApproved = true;
            }

            using (var tiers = Start())
            {
                // The count stays at seven because the three changed colour tiers are swapped for
                // three user copies, not added to them.
                Assert.Equal(changed, Describe(tiers));
                Assert.Equal(7, tiers.ActiveListEntries.Count);
                Assert.True(tiers.EulaApproved);
            }
        }

        [Fact]
        public void BoundariesMustRiseStayBelowTheMaximumAndMatchTheActiveTiersOfTheirGroup()
        {
            using (var tiers = Start())
            {
                // The colour black group has three active tiers and a maximum of 400, so it needs
                // exactly two rising boundaries below 400. Falling values, a boundary equal to
                // 400, or a single boundary are each refused.
                Assert.True(tiers.BoundaryChangeValid(Boundaries(true, LantavoColorantColor.Black, 10, 399)));
                Assert.False(tiers.BoundaryChangeValid(Boundaries(true, LantavoColorantColor.Black, 50, 10)));
                Assert.False(tiers.BoundaryChangeValid(Boundaries(true, LantavoColorantColor.Black, 10, 400)));
                Assert.False(tiers.BoundaryChangeValid(Boundaries(true, LantavoColorantColor.Black, 10)));
                // The black/white cyan group has two active tiers, so one boundary is enough. For
                // the black/white black group, 100 equals its maximum and 0 equals its lower
                // start, and both are refused.
                Assert.True(tiers.BoundaryChangeValid(Boundaries(false, LantavoColorantColor.Cyan, 30)));
                Assert.False(tiers.BoundaryChangeValid(Boundaries(false, LantavoColorantColor.Black, 100)));
                Assert.False(tiers.BoundaryChangeValid(Boundaries(false, LantavoColorantColor.Black, 0)));
                Assert.Throws<ArgumentNullException>(() => tiers.BoundaryChangeValid(null));

                // One bad part rejects the whole request, and nothing is applied.
                var changes = new LantavoAccountingTiersChanges { BoundaryChanges = { Boundaries(false, LantavoColorantColor.Black, 40) } };
                changes.NameChanges.Add(new LantavoAccountingTiersNameChanges { Id = 99, DisplayName = "Nobody" });
                Assert.False(tiers.ApplyTierChanges(changes));
                // A null request returns false, whereas BoundaryChangeValid throws for null.
                Assert.False(tiers.ApplyTierChanges(null));
                // Every active entry still carries the System tag, which shows that no part of the
                // rejected request was applied.
                Assert.All(tiers.ActiveListEntries, x => Assert.Equal(LantavoTagType.System, x.TagType));
            }
        }

        [Fact]
        public void TheOnlyActiveTierOfAGroupSpansFromNoCoverageToItsMaximum()
        {
            using (var tiers = Start())
            {
                Assert.True(tiers.ApplyTierChanges(new LantavoAccountingTiersChanges()));
                // A clone of the entry is deactivated and then handed back through
                // AddUpdatePreset.
                LantavoAccountingTierEntry cyanHigh = tiers.ActiveListEntries.Single(x => x.DisplayName == "Cyan High Density").DeepClone();
                cyanHigh.IsActive = false;
                tiers.AddUpdatePreset(cyanHigh);

                // With Cyan High Density inactive, the cyan black/white group has one active tier,
                // so a change with no boundaries is valid for it.
                Assert.True(tiers.ApplyTierChanges(new LantavoAccountingTiersChanges { BoundaryChanges = { Boundaries(false, LantavoColorantColor.Cyan) } }));
                LantavoAccountingTierEntry cyan = tiers.ActiveListEntries.Single(x => x.MonochromeColorant == LantavoColorantColor.Cyan && !x.IsColor);
                // The remaining Cyan Line tier keeps its own maximum of 10 rather than taking over
                // the 100 of the deactivated tier.
                Assert.Equal(("Cyan Line", 0d, 10d), (cyan.DisplayName, cyan.MinimumCoverage, cyan.MaximumCoverage));
            }
        }

        /// <summary>
        /// Each call creates a new manager, and the caller must dispose it. The restart in the
        /// first test depends on getting a fresh manager each time.
        /// </summary>
        internal LantavoAccountingTierEntryManager Start()
        {
            var tiers = new LantavoAccountingTierEntryManager(_sessionManager, _settingManager);
            tiers.Initialize();
            return tiers;
        }

        /// <summary>
        /// Picks the group by colour flag and monochrome colorant. Leaving out the boundaries
        /// describes a group with a single active tier.
        /// </summary>
        internal static LantavoAccountingTiersBoundaryChanges Boundaries(bool isColor, LantavoColorantColor colorant, params double[] boundaries)
        {
            var change = new LantavoAccountingTiersBoundaryChanges { IsColor = isColor, MonochromeColorant = colorant };
            change.Boundaries.AddRange(boundaries);
            return change;
        }

        /// <summary>
        /// Lists only active presets, one line per tier, in the order the manager keeps them.
        /// </summary>
        private static string[] Describe(LantavoAccountingTierEntryManager tiers)
        {
            return tiers.Presets.Where(x => x.IsActive)
                .Select(x => $"{x.Id} {x.DisplayName} {x.IsColor} {x.MonochromeColorant} {x.MinimumCoverage}-{x.MaximumCoverage} {x.TagType}")
                .ToArray();
        }
    }
}
