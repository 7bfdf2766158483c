/*
 * Keeps at most one DORRELOR Connect connector alive for the host printer and sends uploads
 * through it. Callers queue payloads with UploadData, and a long-running consumer task works
 * through the queue one payload at a time. The upload consumer and the setting, license and
 * target-change handlers all take the same one-slot semaphore before they touch the connector. As
 * a result, creating, replacing, disposing and uploading do not interleave.
 * CreateDorrelorConnectConnector decides, from the host printer serial number and the
 * UseDorrelorConnect setting, whether to keep, replace or drop the connector. It also syncs the
 * license key code both ways on each new connector.
 */
namespace De.Lantavo.Server
{
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Printer;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using IServiceProvider = System.IServiceProvider;

    /// <summary>
    /// This class manages the DORRELOR Connect connector.
    /// </summary>
    /// <seealso cref="ILantavoDorrelorConnectManager" />
    public class LantavoDorrelorConnectManager : ILantavoDorrelorConnectManager, IDisposable
    {
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoLicenseManager _licenseManager;
        private readonly ILantavoSettingManager _settingManager;
        /// <summary>
        /// Builds a connector from the numeric printer serial number (psn) and the IdScope system
        /// setting; RegisterDorrelorConnectConnector treats a null result as failure.
        /// </summary>
        private readonly Func<int, string, Logic.IDorrelorConnectConnector> _connectorFactory;
        /// <summary>
        /// One-slot gate held by the event handlers and the upload consumer around every read or
        /// replacement of _dorrelorConnectConnector and _backupPsn.
        /// </summary>
        private readonly SemaphoreSlim _dorrelorConnectSemaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Records each WaitAsync task on the semaphore so that Dispose can wait for pending
        /// acquisitions before it disposes the semaphore.
        /// </summary>
        private readonly List<Task> _dorrelorConnectSemaphoreTasks = new List<Task>();
        /// <summary>
        /// Payloads waiting for the upload consumer. BlockingCollection uses a ConcurrentQueue by
        /// default, so payloads are uploaded in the order they were added.
        /// </summary>
        private readonly BlockingCollection<string> _uploadRequests = new BlockingCollection<string>();
        private LantavoInstalledPrinter _hostPrinter;
        /// <summary>
        /// Serial number the current connector was created for, or 0 when there is none.
        /// CreateDorrelorConnectConnector compares it with the current serial number to detect a
        /// changed host printer.
        /// </summary>
        private int _backupPsn;
        /// <summary>
        /// Null whenever no connection exists; the next upload then tries to create one first.
        /// </summary>
        private Logic.IDorrelorConnectConnector _dorrelorConnectConnector;
        /// <summary>
        /// Cancels the consumer's blocking take; Dispose sets it and _consumerUploadTask back to
        /// null.
        /// </summary>
        private CancellationTokenSource _consumerUploadCancellationToken;
        private Task _consumerUploadTask;
        private bool _disposed;

        /// <summary>
        /// Gets a value indicating whether DORRELOR Connect is being used for the communication or not.
        /// </summary>
        public bool UseDorrelorConnect { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoDorrelorConnectManager"/> class.
        /// </summary>
        /// <param name="targetManager">The target manager.</param>
        /// <param name="licenseManager">The license manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="connectorFactory">Connector factory.</param>
        /// <exception cref="ArgumentNullException">targetManager.</exception>
        public LantavoDorrelorConnectManager(
            ILantavoTargetManager targetManager,
            ILantavoLicenseManager licenseManager,
            ILantavoSettingManager settingManager,
            Func<int, string, Logic.IDorrelorConnectConnector> connectorFactory)
        {
            // All four guard clauses run before any event subscription, so a failed construction
            // leaves no handler attached to the managers.
            _targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            _connectorFactory = connectorFactory ?? throw new ArgumentNullException(nameof(connectorFactory));
            // From here on the three handlers may run at any time; each of them takes the
            // semaphore before touching the connector.
            _licenseManager.LicenseChanged += this.LicenseManager_LicenseChanged;
            _targetManager.TargetChanged += this.TargetManager_TargetChanged;
            _settingManager.ServerSetting.SystemSetting.PropertyChanged += this.SystemSetting_PropertyChanged;

            // Only the cached flag is read here. No connector is created during construction; the
            // first upload or change event creates it.
            this.UseDorrelorConnect = _settingManager.ServerSetting.SystemSetting.UseDorrelorConnect;

            // start consumer thread
            this._consumerUploadCancellationToken = new CancellationTokenSource();
            // The token source has to exist before this call, because StartUploadConsumer passes
            // its Token to Task.Factory.StartNew while building the task.
            this.StartUploadConsumer();
        }

        /// <summary>
        /// Upload data via DORRELOR Connect.
        /// </summary>
        /// <param name="payload">Payload.</param>
        public void UploadData(string payload)
        {
            // Returns at once. The consumer task uploads the payload later, and failures there are
            // only traced, never reported back to the caller.
            _uploadRequests.Add(payload);
        }

        /// <summary>
        /// Handles changes of the system settings.
        /// </summary>
#pragma warning disable AsyncFixer01 // The method/property is a fire and forget async-void method
        private async void SystemSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
#pragma warning restore AsyncFixer01 // The method/property is a fire and forget async-void method
        {
            // Only a change of UseDorrelorConnect matters here. Every other system setting change is
            // ignored.
            if (e.PropertyName.Equals(nameof(UseDorrelorConnect), StringComparison.Ordinal))
            {
                // The cached flag is updated before waiting for the semaphore, so
                // CreateDorrelorConnectConnector sees the new value when it runs. True creates a
                // connector if none exists; false disposes the current one.
                UseDorrelorConnect = _settingManager.ServerSetting.SystemSetting.UseDorrelorConnect;

                // The WaitAsync task is recorded for Dispose before it is awaited; every semaphore
                // user in this class follows the same pattern.
                Task task = _dorrelorConnectSemaphoreSlim.WaitAsync();
                _dorrelorConnectSemaphoreTasks.Add(task);
                await task;

                try
                {
                    await this.CreateDorrelorConnectConnector().ConfigureAwait(false);
                }
                finally
                {
                    // Released in finally so that a throwing connector call cannot leave the
                    // semaphore taken and block every later upload and handler.
                    _dorrelorConnectSemaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Event handler for the key code ILantavoLicenseManager.LicenseChanged event.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event args</param>
#pragma warning disable AsyncFixer01 // The method/property is a fire and forget async-void method
        private async void LicenseManager_LicenseChanged(object sender, LantavoLicenseChangedEventArgs e)
#pragma warning restore AsyncFixer01 // The method/property is a fire and forget async-void method
        {
            // A blank or missing key code is not pushed to the device twin.
            if (!string.IsNullOrWhiteSpace(_licenseManager.LicenseData?.KeyCode))
            {
                Task task = _dorrelorConnectSemaphoreSlim.WaitAsync();
                _dorrelorConnectSemaphoreTasks.Add(task);
                await task;

                try
                {
                    // SetDeviceTwin also returns false when no connector exists, so a license
                    // change without a connection leads to a fresh connection attempt. A rejected
                    // twin update likewise drops the connector and rebuilds it.
                    if (!await SetDeviceTwin(_licenseManager.LicenseData.KeyCode))
                    {
                        this.UnregisterDorrelorConnectConnector();
                        await this.CreateDorrelorConnectConnector().ConfigureAwait(false);
                    }
                }
                finally
                {
                    _dorrelorConnectSemaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// TargetManager's TargetChanged event handler.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event args</param>
#pragma warning disable AsyncFixer01 // The method/property is a fire and forget async-void method
        private async void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
#pragma warning restore AsyncFixer01 // The method/property is a fire and forget async-void method
        {
            try
            {
                // The change types are tested one by one with HasFlag, so an event carrying
                // UpdateTarget together with UpdateTargetState runs both branches below.
                if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.Initialized) || e.ChangeType.HasFlag(LantavoTargetChangeTypes.AddTarget)
                    || e.ChangeType.HasFlag(LantavoTargetChangeTypes.UpdateTarget))
                {
                    this.RegisterHostPrinter(_targetManager.HostPrinter);
                }

                // CreateDorrelorConnectConnector keeps an existing connector while the serial
                // number is unchanged. For example, a state update that still reports serial
                // 12345678 leaves the connection as it is. A different serial, or a missing one,
                // replaces or drops it.
                if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.UpdateTargetState)
                    && _targetManager.HostPrinter != null
                    && e.TargetId == _targetManager.HostPrinter.Id)
                {
                    // host printer status has changed - reconnect to DorrelorConnect
                    Task task = _dorrelorConnectSemaphoreSlim.WaitAsync();
                    _dorrelorConnectSemaphoreTasks.Add(task);
                    await task;

                    try
                    {
                        await this.CreateDorrelorConnectConnector().ConfigureAwait(false);
                    }
                    finally
                    {
                        _dorrelorConnectSemaphoreSlim.Release();
                    }
                }
            }
            catch (Exception exception)
            {
                // Caught here because an exception leaving an async void handler cannot be
                // observed by the code that raised the event.
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Raised by the connector. This handler only updates the license, not the connector, so it
        /// runs without the semaphore. Exceptions are traced so they do not propagate back into the
        /// connector.
        /// </summary>
        private void DorrelorConnectConnector_DesiredKeyCodeChanged(object sender, DesiredKeyCodeChangedEventArgs e)
        {
            try
            {
                this.SetNewKeyCode(e.DesiredKeyCode);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Starts the consumer.
        /// </summary>
        private void StartUploadConsumer()
        {
            // LongRunning asks the default scheduler for a dedicated thread, because
            // GetConsumingEnumerable blocks while the queue is empty.
            this._consumerUploadTask = Task.Factory.StartNew(async () =>
                {
                    if (this._consumerUploadCancellationToken != null)
                    {
                        try
                        {
                            // Each upload is awaited before the next payload is taken, so uploads
                            // never run in parallel. Cancelling the token ends the blocking
                            // enumeration with OperationCanceledException.
                            foreach (string payload in this._uploadRequests.GetConsumingEnumerable(this._consumerUploadCancellationToken.Token))
                            {
                                await UploadDataInternal(payload).ConfigureAwait(false);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // ignore it as it's expected when we dispose
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning($"Cannot start consumer because cancellation token already null.");
                    }
                }, this._consumerUploadCancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs under the semaphore for each queued payload and connects lazily. If an upload
        /// fails, it rebuilds the connector and tries exactly once more. After a second failure, or
        /// when no connector can be built, the payload is dropped with a trace and not put back in
        /// the queue.
        /// </summary>
        private async Task UploadDataInternal(string payload)
        {
            Task task = _dorrelorConnectSemaphoreSlim.WaitAsync();
            _dorrelorConnectSemaphoreTasks.Add(task);
            await task;

            try
            {
                if (_dorrelorConnectConnector == null)
                {
                    await this.CreateDorrelorConnectConnector().ConfigureAwait(false);
                }

                if (_dorrelorConnectConnector != null)
                {
                    bool success = await this._dorrelorConnectConnector.UploadData(payload).ConfigureAwait(false);

                    if (!success)
                    {
                        // something went wrong - release the current connector, connect again and try it once again.
                        this.UnregisterDorrelorConnectConnector();
                        await this.CreateDorrelorConnectConnector().ConfigureAwait(false);
                        if (_dorrelorConnectConnector != null)
                        {
                            success = await this._dorrelorConnectConnector.UploadData(payload).ConfigureAwait(false);
                            if (!success)
                            {
                                // Dropping the connector here means the next payload starts with a
                                // fresh connection attempt.
                                this.UnregisterDorrelorConnectConnector();
                                LantavoTracer.TraceInfo("Can't upload data to DORRELOR Connect. Retry failed.");
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Can't upload data to DORRELOR Connect. Connection not available.");
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Can't upload data to DORRELOR Connect. Connection not available.");
                }
            }
            finally
            {
                _dorrelorConnectSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Returns false in three cases: there is no connector, the connector reports failure, or
        /// the connector throws. A thrown exception is traced rather than rethrown so that the
        /// callers' reconnect logic can still run.
        /// </summary>
        private async Task<bool> SetDeviceTwin(string keyCode)
        {
            bool retVal = false;

            if (_dorrelorConnectConnector != null)
            {
                try
                {
                    retVal = await _dorrelorConnectConnector.SetDeviceTwin(keyCode).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adopts a key code received from DORRELOR Connect into the license, calling UpdateLicense
        /// only when the installed code is missing or differs. For example, installed "A" and
        /// incoming "B" updates to "B", while incoming "A" changes nothing. An empty incoming code
        /// never touches the license.
        /// </summary>
        private void SetNewKeyCode(string keyCode)
        {
            if (!string.IsNullOrEmpty(keyCode))
            {
                if (string.IsNullOrEmpty(_licenseManager.LicenseData?.KeyCode))
                {
                    _licenseManager.UpdateLicense(keyCode);
                    LantavoTracer.TraceInfo("Because there was no key code, set the code from DORRELOR Connect.");
                }
                else if (_licenseManager.LicenseData.KeyCode != keyCode)
                {
                    _licenseManager.UpdateLicense(keyCode);
                    LantavoTracer.TraceInfo("The installed key code is different from the one from DORRELOR Connect. Hence, updated the installed key code.");
                }
            }
            else
            {
                LantavoTracer.TraceWarning($"{nameof(SetNewKeyCode)} was called, but no valid key code was set.");
            }
        }

        /// <summary>
        /// Every caller holds the semaphore. The outcome depends on the host printer serial number,
        /// the UseDorrelorConnect flag, and whether a connector already exists along with its
        /// _backupPsn.
        /// </summary>
        private async Task CreateDorrelorConnectConnector()
        {
            int psn = 0;

            // Without a host printer there is no serial number, so no connector is made.
            if (!string.IsNullOrEmpty(_targetManager.HostPrinter?.PrinterStateInfo.ProductInfo.SerialNumber))
            {
                try
                {
                    // A non-numeric serial number leaves psn at 0. RegisterDorrelorConnectConnector
                    // then rejects it as invalid.
                    psn = Convert.ToInt32(_targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceWarning("Cannot create DORRELOR Connector, because the printer serial number cannot be converted from '{0}'. The error message is '{1}'.",
                        _targetManager.HostPrinter.PrinterStateInfo.ProductInfo.SerialNumber,
                        e.MessageAndType());
                }

                if (this.UseDorrelorConnect)
                {
                    // Example: the connector was built for 12345678 and the printer now reports
                    // 23456789, or an unparsable serial that gives psn 0. The old connector is
                    // disposed so that a new one can be registered below. With an unchanged psn
                    // the existing connector is kept and nothing further happens.
                    if (psn != _backupPsn
                        && _dorrelorConnectConnector != null)
                    {
                        this.UnregisterDorrelorConnectConnector();
                    }

                    if (_dorrelorConnectConnector == null
                        && RegisterDorrelorConnectConnector(psn))
                    {
                        // The new connector first hands its desired key code to the license, and
                        // then the license key code is written to the device twin. If that write
                        // fails, the connector is discarded so the next trigger starts over.
                        SetNewKeyCode(_dorrelorConnectConnector.DesiredKeyCode);
                        if (await this.SetDeviceTwin(_licenseManager.LicenseData.KeyCode).ConfigureAwait(false))
                        {
                            LantavoTracer.TraceInfo($"DORRELOR Connect connector created for PSN {psn}.");
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"Could not create DORRELOR Connect connector for PSN {psn}. Setting device twin failed.");
                            this.UnregisterDorrelorConnectConnector();
                        }
                    }
                }
                else
                {
                    // With the setting switched off, any existing connector is disposed.
                    this.UnregisterDorrelorConnectConnector();
                }
            }
            else
            {
                // Also reached when there is no host printer at all.
                LantavoTracer.TraceError($"Cannot convert the printer serial number from an empty string");
                this.UnregisterDorrelorConnectConnector();
            }
        }

        /// <summary>
        /// Unsubscribes before disposing so that events from the disposed connector no longer reach
        /// SetNewKeyCode. _backupPsn is reset even without a connector, so the next
        /// CreateDorrelorConnectConnector never compares against a stale serial number.
        /// </summary>
        private void UnregisterDorrelorConnectConnector()
        {
            if (_dorrelorConnectConnector != null)
            {
                _dorrelorConnectConnector.DesiredKeyCodeChanged -= this.DorrelorConnectConnector_DesiredKeyCodeChanged;
                _dorrelorConnectConnector.Dispose();
                _dorrelorConnectConnector = null;
            }

            this._backupPsn = 0;
        }

        private void RegisterHostPrinter(LantavoInstalledPrinter printer)
        {
            // Only the reference is stored; the connector is not touched here, because it follows
            // host printer state changes instead.
            if (!ReferenceEquals(this._hostPrinter, printer))
            {
                this._hostPrinter = printer;
            }
        }

        /// <summary>
        /// Implements IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources of this instance.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code and managed resources are disposed.
        /// </summary>
        /// <param name="disposing">disposing.</param>
        private void Dispose(bool disposing)
        {
            // The _disposed flag turns every call after the first into a no-op.
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed resources.
                if (disposing)
                {
                    // Blocks until each recorded WaitAsync has been granted, then disposes the
                    // semaphore. The consumer is cancelled and waited for only after that.
                    Task.WaitAll(_dorrelorConnectSemaphoreTasks.ToArray());
                    _dorrelorConnectSemaphoreSlim.Dispose();
                    if (this._consumerUploadCancellationToken != null
                        && this._consumerUploadTask != null)
                    {
                        // Cancel makes GetConsumingEnumerable throw OperationCanceledException,
                        // which the consumer swallows; Wait then blocks until the consumer task
                        // has finished.
                        this._consumerUploadCancellationToken?.Cancel();
                        this._consumerUploadTask?.Wait();
                        this._consumerUploadCancellationToken?.Dispose();
                        this._consumerUploadTask?.Dispose();
                        this._consumerUploadCancellationToken = null;
                        this._consumerUploadTask = null;
                    }
                }

                // Note disposing has been done.
                this._disposed = true;
            }
        }

        /// <summary>
        /// Accepts only psn values above 10000000. For example, 12345678 is registered, while
        /// 10000000 itself or the 0 left by a failed parse is rejected. On success it subscribes to
        /// DesiredKeyCodeChanged and records psn in _backupPsn. On every failure path it sets
        /// _backupPsn to 0 and returns false.
        /// </summary>
        private bool RegisterDorrelorConnectConnector(int psn)
        {
            bool retVal = false;

            if (psn > 10000000)
            {
                try
                {
                    _dorrelorConnectConnector = this._connectorFactory(psn, _settingManager.ServerSetting.SystemSettingStatic.IdScope);
                    if (this._dorrelorConnectConnector != null)
                    {
                        this._dorrelorConnectConnector.DesiredKeyCodeChanged += DorrelorConnectConnector_DesiredKeyCodeChanged;
                        this._backupPsn = psn;
                        retVal = true;
                    }
                    else
                    {
                        this._backupPsn = 0;
                        LantavoTracer.TraceWarning($"Could not create DORRELOR Connect connector for PSN {psn}.");
                    }
                }
                catch (Exception e)
                {
                    this._backupPsn = 0;
                    LantavoTracer.TraceException(e, $"Could not create DORRELOR Connect connector for PSN {psn}.");
                }
            }
            else
            {
                this._backupPsn = 0;
                LantavoTracer.TraceWarning($"The psn was detected as {psn}, which is invalid. No DORRELOR Connect connector was created.");
            }

            return retVal;
        }
    }
}
