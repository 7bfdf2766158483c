/*
 * Checks two system helpers on the real machine. ToDynamicTimeZoneInformation turns a TimeZoneInfo
 * into dynamic time zone information: the bias in minutes with the sign of the UTC offset
 * inverted, the names, the daylight flag, and the transition dates of the rule in effect now.
 * GetLocalMachineRegistryKey opens an existing key under HKEY_LOCAL_MACHINE and gives null for a
 * missing or blank path.
 */
namespace Lantavo.Tests.Common
{
    using System;
    using De.Lantavo.Common.SystemTool;
    using Microsoft.Win32;
    using Xunit;

    public class SystemToolTests
    {
        [Fact]
        public void ZoneWithDaylightSavingTakesBiasesNamesAndTheActiveRule()
        {
            // From 2000 on, with one hour of daylight saving, from the last (fifth) Sunday of
            // March at 2:00 to the last Sunday of October at 3:00.
            var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
                new DateTime(2000, 1, 1), DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday));
            var zone = TimeZoneInfo.CreateCustomTimeZone("Test/Summer", TimeSpan.FromHours(1), "Summer", "Standard", "Daylight", new[] { rule });

            var info = zone.ToDynamicTimeZoneInformation();

            // An offset of UTC+1 is a bias of -60, the minutes that take local time back to UTC;
            // the one-hour delta likewise gives a daylight bias of -60.
            Assert.Equal(-60, info.Bias);
            Assert.Equal(-60, info.DaylightBias);
            Assert.False(info.DynamicDaylightTimeDisabled);
            Assert.Equal("Daylight", info.DaylightName);
            Assert.Equal("Standard", info.StandardName);
            // The rule is found by the current time; the only rule runs to DateTime.MaxValue.Date,
            // so it is found in any year from 2000 on.
            var active = Array.Find(zone.GetAdjustmentRules(), r => DateTime.Now >= r.DateStart && DateTime.Now <= r.DateEnd);
            // The daylight start is the active rule's yearly transition, which has no year.
            Assert.Equal(active.DaylightTransitionStart.Month, info.DaylightDate.Month);
            Assert.Equal(0, info.DaylightDate.Year);
            var end = active.DaylightTransitionEnd;
            Assert.Equal(end.Month, info.StandardDate.Month);
            // A floating rule puts its week in the Day field, 5 here for the last Sunday; a fixed
            // rule would put its day of the month.
            Assert.Equal(end.IsFixedDateRule ? end.Day : end.Week, info.StandardDate.Day);
            Assert.Equal(end.TimeOfDay.Hour, info.StandardDate.Hour);
        }

        [Fact]
        public void ZoneWithoutDaylightSavingDisablesDynamicDaylightTime()
        {
            var zone = TimeZoneInfo.CreateCustomTimeZone("Test/Plain", TimeSpan.FromHours(-5), "Plain", "Plain Standard");

            var info = zone.ToDynamicTimeZoneInformation();

            // UTC-5 is 5 × 60 minutes added to reach UTC, so the bias is 300.
            Assert.Equal(300, info.Bias);
            Assert.True(info.DynamicDaylightTimeDisabled);
            Assert.Equal(string.Empty, info.DaylightName);
            Assert.Equal("Test/Plain", info.TimeZoneKeyName);
            Assert.Throws<ArgumentNullException>(() => ((TimeZoneInfo)null).ToDynamicTimeZoneInformation());
        }

        [Fact]
        public void RegistryKeyIsOpenedWhenItExistsAndNullOtherwise()
        {
            // The key is made first so that the lookup has one to open; the null check covers
            // CreateSubKey returning none.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LantavoTests")?.Dispose();

            using (var key = LantavoRegistry.GetLocalMachineRegistryKey(@"SOFTWARE\LantavoTests"))
            {
                Assert.NotNull(key);
            }

            Assert.Null(LantavoRegistry.GetLocalMachineRegistryKey(@"SOFTWARE\LantavoTests\Missing"));
            // A blank path gives null rather than an exception.
            Assert.Null(LantavoRegistry.GetLocalMachineRegistryKey(" "));
        }
    }
}
