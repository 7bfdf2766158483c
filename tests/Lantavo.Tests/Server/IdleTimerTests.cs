/*
 * Drives the power idle timer with settings where Warm is active after 1 s, WarmSleep is inactive,
 * and ColdSleep is active after 2 s. Every power state the timer raises is queued in `_states`,
 * and `Taken` drains whatever has arrived. `Start` builds the timer with per-state minimum idle
 * times and a clock that always returns `DateTime.MinValue`, then activates it and restarts it at
 * `Idle`. The tests move time on by sleeping and then call `UpdateIdleTimer` with the time of the
 * last activity, where `DateTime.MinValue` stands for no activity.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using Xunit;

    public sealed class IdleTimerTests : IDisposable
    {
        /// <summary>
        /// WarmSleep is inactive, so the timer skips it; each idle time counts from the restart or
        /// from the last activity.
        /// </summary>
        private readonly LantavoPowerSaveSetting _setting = new LantavoPowerSaveSetting
        {
            PowerSaveIdleEvents = new Dictionary<LantavoPrinterPowerState, LantavoIdleTimeEntry>
            {
                { LantavoPrinterPowerState.Warm, new LantavoIdleTimeEntry { Active = true, IdleTime = TimeSpan.FromSeconds(1) } },
                { LantavoPrinterPowerState.WarmSleep, new LantavoIdleTimeEntry { Active = false, IdleTime = TimeSpan.FromSeconds(1) } },
                { LantavoPrinterPowerState.ColdSleep, new LantavoIdleTimeEntry { Active = true, IdleTime = TimeSpan.FromSeconds(2) } },
            },
        };

        /// <summary>
        /// Events can arrive from the timer's own thread, hence a blocking collection.
        /// </summary>
        private readonly BlockingCollection<LantavoPrinterPowerState> _states = new BlockingCollection<LantavoPrinterPowerState>();
        private LantavoPowerIdleTimer _timer;

        public void Dispose()
        {
            _timer?.Dispose();
        }

        [Fact]
        public void ThePrinterStepsIntoEachActivePowerStateOnceItsIdleTimeHasPassedAndARestartCountsAgain()
        {
            Start(TimeSpan.Zero);

            // At 1.1 s, Warm's 1 s idle time has passed.
            Thread.Sleep(1100);
            _timer.UpdateIdleTimer(DateTime.MinValue);
            Assert.Equal(new[] { LantavoPrinterPowerState.Warm }, Taken());

            // At about 2.1 s, ColdSleep's 2 s has passed; the inactive WarmSleep is not raised
            // between the two.
            Thread.Sleep(1000);
            _timer.UpdateIdleTimer(DateTime.MinValue);
            Assert.Equal(new[] { LantavoPrinterPowerState.ColdSleep }, Taken());

            // A restart at `Idle` reports `Idle` and starts counting again from zero.
            _timer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
            _timer.UpdateIdleTimer(DateTime.MinValue);
            Assert.Equal(new[] { LantavoPrinterPowerState.Idle }, Taken());
            Thread.Sleep(2100);
            // After 2.1 s both idle times have passed, so one update raises Warm and then
            // ColdSleep.
            _timer.UpdateIdleTimer(DateTime.MinValue);
            Assert.Equal(new[] { LantavoPrinterPowerState.Warm, LantavoPrinterPowerState.ColdSleep }, Taken());
        }

        [Fact]
        public void ActivityDeactivationAndTheMinimumIdleTimesHoldThePowerStateBack()
        {
            // Warm may not be entered within 5 minutes.
            Start(TimeSpan.FromMinutes(5));

            Thread.Sleep(1100);
            // Reporting current activity raises nothing, even though Warm's 1 s has passed.
            _timer.UpdateIdleTimer(DateTime.Now);
            Assert.Empty(Taken());

            Thread.Sleep(1100);
            // Only 1.1 s after that activity, ColdSleep's 2 s has not passed, and Warm is held
            // back by its minimum.
            _timer.UpdateIdleTimer(DateTime.MinValue);
            Assert.Empty(Taken());
            Thread.Sleep(1000);
            _timer.UpdateIdleTimer(DateTime.MinValue);
            // At 2.1 s after the activity, ColdSleep is raised, and Warm is still skipped.
            Assert.Equal(new[] { LantavoPrinterPowerState.ColdSleep }, Taken());

            // Deactivating reports `Hibernated` immediately.
            _timer.RestartIdleTimer(false);
            Assert.Equal(new[] { LantavoPrinterPowerState.Hibernated }, Taken());
            _timer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
            Thread.Sleep(2100);
            _timer.UpdateIdleTimer(DateTime.MinValue);
            // While deactivated, the restart reports only `Idle`, and no power-save state follows
            // even after 2.1 s.
            Assert.Equal(new[] { LantavoPrinterPowerState.Idle }, Taken());
        }

        [Fact]
        public void AChangedSettingRestartsTheTimerFromHibernatedAfterASecond()
        {
            Start(TimeSpan.Zero);

            // The timer holds the same settings object, so changing it takes effect without any
            // call on the timer.
            _setting.PowerSaveIdleEvents[LantavoPrinterPowerState.Warm].IdleTime = TimeSpan.FromSeconds(3);

            // Within 5 seconds, the changed setting makes the timer report `Hibernated` on its
            // own.
            Assert.True(_states.TryTake(out var state, TimeSpan.FromSeconds(5)));
            Assert.Equal(LantavoPrinterPowerState.Hibernated, state);
        }

        /// <summary>Starts the timer activated, with the printer idle, and the given minimum idle time of Warm.</summary>
        private void Start(TimeSpan warmMinimum)
        {
            // Minimum idle time per state, on top of the idle times in the settings.
            var minimums = new Dictionary<LantavoPrinterPowerState, TimeSpan>
            {
                { LantavoPrinterPowerState.Warm, warmMinimum },
                { LantavoPrinterPowerState.WarmSleep, TimeSpan.Zero },
                { LantavoPrinterPowerState.ColdSleep, TimeSpan.Zero },
            };
            _timer = new LantavoPowerIdleTimer(_setting, minimums, () => DateTime.MinValue);
            _timer.IdleTimerElapsedEvent += (sender, e) => _states.Add(e.PrinterPowerState);
            // Activating reports `Hibernated` first, and the restart at `Idle` then reports
            // `Idle`.
            _timer.RestartIdleTimer(true);
            _timer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
            Assert.Equal(new[] { LantavoPrinterPowerState.Hibernated, LantavoPrinterPowerState.Idle }, Taken());
        }

        private LantavoPrinterPowerState[] Taken()
        {
            var taken = new List<LantavoPrinterPowerState>();
            // `TryTake` without a timeout returns at once, so only the states already raised are
            // taken.
            while (_states.TryTake(out var state))
            {
                taken.Add(state);
            }
            return taken.ToArray();
        }
    }
}
