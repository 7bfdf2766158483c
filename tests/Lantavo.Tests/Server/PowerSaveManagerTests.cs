/*
 * Drives the power-save manager through interface fakes and a real installed-printer object whose
 * state the tests change directly. The constructor wires the fakes: the setting manager returns
 * one server setting that the tests edit, and the callback manager runs every callback action on
 * one client fake. The job manager captures the PendingJobsChanged handler so a test can raise it,
 * and it reports active jobs only for the host printer. Results are observed asynchronously:
 * printer actions through the target manager's recorded calls and state notices through the
 * client's recorded calls, each awaited up to a fixed limit.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using Xunit;

    public sealed class PowerSaveManagerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for each wait on recorded calls. The manager's reactions are awaited rather
        /// than expected right after the trigger.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly InterfaceFake<ILantavoTargetManager> _targets = new InterfaceFake<ILantavoTargetManager>();
        private readonly InterfaceFake<ILantavoJobManager> _jobs = new InterfaceFake<ILantavoJobManager>();
        private readonly InterfaceFake<ILantavoServiceCallback> _client = new InterfaceFake<ILantavoServiceCallback>();
        private readonly LantavoInstalledPrinter _printer = new LantavoInstalledPrinter { Id = 1, IsAvailable = true, DisplayName = "Plotter" };
        private readonly LantavoServerSetting _serverSetting = new LantavoServerSetting();
        private readonly LantavoPowerSaveManager _manager;
        /// <summary>
        /// Set when the manager subscribes to PendingJobsChanged. Invoking it tells the manager
        /// that pending jobs changed.
        /// </summary>
        private EventHandler<EventArgs> _pendingJobsChanged;

        public PowerSaveManagerTests()
        {
            var settings = new InterfaceFake<ILantavoSettingManager>();
            settings.Answer("get_ServerSetting", _ => _serverSetting);
            var callbacks = new InterfaceFake<ILantavoCallbackManager<ILantavoServiceCallback>>()
                .Answer("GetClientIds", _ => new[] { Guid.NewGuid() })
                .Answer("TryPing", _ => true)
                .Answer("Execute", args => { ((Action<ILantavoServiceCallback>)args[1])(_client.Object); return null; });
            var sessions = new InterfaceFake<ILantavoSessionManager>().Answer("GetClientsByType", _ => new List<LantavoSessionInfo>());
            _targets.Answer("get_HostPrinter", _ => _printer);
            _jobs.Answer("add_PendingJobsChanged", args => { _pendingJobsChanged = (EventHandler<EventArgs>)args[0]; return null; })
                .Answer("AreAnyActiveJobsForPrinterAvailable", args => args[0] == _printer ? true : (bool?)null);
            // With no response on the bidirectional channel, the first test expects the manager to
            // report cold sleep at initialization.
            _printer.PrinterStateInfo.BidiState.State = LantavoBidiState.NoResponse;
            _manager = new LantavoPowerSaveManager(settings.Object, callbacks.Object, _targets.Object, _jobs.Object, sessions.Object);
        }

        public void Dispose()
        {
            _manager.Dispose();
        }

        [Fact]
        public void AJobWakesTheSleepingPrinterAndARequestSendsItToSleep()
        {
            // Initialization reads the printer state and at once tells the client about it, so a
            // notice is waiting before anything else happens.
            _manager.Initialize();
            Assert.Equal(LantavoPrinterPowerState.ColdSleep, _manager.PrinterPowerState);
            Assert.Equal(new object[] { LantavoPrinterPowerState.ColdSleep }, NextCallback());

            // With active jobs on the host printer, the manager is expected to wake the sleeping
            // printer with CancelSleep.
            _pendingJobsChanged(_jobs.Object, EventArgs.Empty);
            AssertAction(LantavoOpenApiExecuteFunction.CancelSleep);

            // Only the shared printer object is changed; the manager is expected to notice Online
            // by itself and report Ready.
            _printer.PrinterStateInfo.BidiState.State = LantavoBidiState.Online;
            Assert.Equal(LantavoPrinterPowerState.Ready, _manager.PrinterPowerState);
            Assert.Equal(new object[] { LantavoPrinterPowerState.Ready }, NextCallback());

            _manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.ColdSleep);
            AssertAction(LantavoOpenApiExecuteFunction.ColdSleep);
        }

        [Fact]
        public void TheWeeklyScheduleSendsThePrinterToSleepAtItsPowerDownTime()
        {
            var powerSave = _serverSetting.SystemSetting.PowerSaveSetting;
            // Only today's weekly entry is activated, with its power-down time six seconds ahead,
            // so the timer is due well inside the wait limit.
            var today = powerSave.PowerSaveUpDownSetting.PowerSaveUpDownEvents[DateTime.Now.DayOfWeek];
            today.Active = true;
            today.PowerDown = DateTime.Now.TimeOfDay + TimeSpan.FromSeconds(6);
            powerSave.PowerSaveTimerTypes = LantavoPowerSaveTimerTypes.UpDownTimer;
            // The printer starts online, so the scheduled ColdSleep is a real change of state.
            _printer.PrinterStateInfo.BidiState.State = LantavoBidiState.Online;
            _manager.Initialize();

            AssertAction(LantavoOpenApiExecuteFunction.ColdSleep);
        }

        [Fact]
        public void AWarmPrinterWhoseErrorsClearWakesUp()
        {
            _printer.PrinterStateInfo.BidiState.State = LantavoBidiState.Online;
            // Warm-sleep activities on an online printer make the manager start in WarmSleep.
            _printer.PrinterStateInfo.State.Activities = LantavoPrinterActivities.WarmSleepStates;
            _manager.Initialize();
            Assert.Equal(LantavoPrinterPowerState.WarmSleep, _manager.PrinterPowerState);

            // The error is set and then cleared, and the manager is expected to send CancelSleep.
            // Only the resulting action is asserted, not any reaction to the error itself.
            _printer.PrinterStateInfo.State.Errors = (LantavoPrinterErrors)1;
            _printer.PrinterStateInfo.State.Errors = LantavoPrinterErrors.NoError;
            AssertAction(LantavoOpenApiExecuteFunction.CancelSleep);
        }

        [Fact]
        public void RequestsThePrinterCannotTakeSendNothing()
        {
            // A request before Initialize throws, and a second Initialize throws too, so
            // initialization can happen only once.
            Assert.Throws<InvalidOperationException>(() => _manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Ready));
            _manager.Initialize();
            Assert.Throws<InvalidOperationException>(() => _manager.Initialize());

            // From cold sleep the printer cannot go to warm sleep.
            _manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Warm);

            // A printer that is not available or reports an error state is not switched.
            _printer.IsAvailable = false;
            _manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Ready);
            _printer.IsAvailable = true;
            _printer.PrinterStateInfo.State.Activities = LantavoPrinterActivities.ErrorStates;
            _manager.ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Ready);
            // None of the three requests above may reach the printer; the assertion scans every
            // recorded target call for ExecuteHostPrinterAction.
            Assert.DoesNotContain(_targets.Calls.ToArray(), x => x.name == nameof(ILantavoTargetManager.ExecuteHostPrinterAction));

            // After Dispose, other calls throw ObjectDisposedException. The class's own Dispose
            // calls it a second time, which must not throw or the test fails.
            _manager.Dispose();
            Assert.Throws<ObjectDisposedException>(() => _manager.SetLastActivityDateTime(DateTime.Now));
        }

        private void AssertAction(LantavoOpenApiExecuteFunction function)
        {
            var deadline = DateTime.Now + Wait;
            // TryTake consumes recorded calls in order and drops those that don't match, so a
            // later assertion only sees calls made after this match. The remaining time shrinks on
            // each pass.
            while (_targets.Calls.TryTake(out var call, deadline - DateTime.Now))
            {
                if (call.name == nameof(ILantavoTargetManager.ExecuteHostPrinterAction) && (LantavoOpenApiExecuteFunction)call.args[0] == function)
                {
                    return;
                }
            }

            // The message names the expected function that never arrived.
            throw new TimeoutException(function.ToString());
        }

        private object[] NextCallback()
        {
            // Takes the next client notice, failing if none arrives in time, and insists that it
            // is the power-state change. Its arguments are returned for comparison.
            Assert.True(_client.Calls.TryTake(out var call, Wait));
            Assert.Equal(nameof(ILantavoServiceCallback.ServiceCallbackPrinterPowerStateChanged), call.name);
            return call.args;
        }
    }
}
