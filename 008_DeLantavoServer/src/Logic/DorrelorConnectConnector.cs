/*
 * Connects a device, identified by its numeric PSN, to an Azure IoT hub. Create builds the
 * instance, which derives symmetric enrollment keys from the PSN, then blocks on InitializeAsync:
 * that call registers through the Device Provisioning Service to learn the assigned hub, opens an
 * AMQP-over-WebSocket DeviceClient, subscribes to desired-property changes and reads any desired
 * key code from the twin. Afterwards UploadData sends JSON telemetry and SetDeviceTwin writes PSN,
 * key code and version into the reported properties. Desired-property pushes reach
 * HandleTwinUpdateNotificationsAsync, which updates DesiredKeyCode, raises DesiredKeyCodeChanged
 * and reports the key code back. Both public methods return false instead of throwing when the
 * client is null or a call fails.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common;

    using Microsoft.Azure.Devices.Client;
    using Microsoft.Azure.Devices.Client.Exceptions;
    using Microsoft.Azure.Devices.Client.Transport;
    using Microsoft.Azure.Devices.Provisioning.Client;
    using Microsoft.Azure.Devices.Provisioning.Client.Transport;
    using Microsoft.Azure.Devices.Shared;

    using Newtonsoft.Json.Linq;

    using Exception = System.Exception;

    public sealed class DorrelorConnectConnector : IDisposable, IDorrelorConnectConnector
    {
        /// <summary>
        /// These names are used both for reported properties and for reading desired properties;
        /// keyCode is matched ignoring case in HandleTwinUpdateNotificationsAsync.
        /// </summary>
        public const string DeviceTwinKeyCodePropertyName = "keyCode";
        public const string DeviceTwinPsnPropertyName = "psn";
        public const string DeviceTwinVersionPropertyName = "version";
        private readonly string _idScope;
        /// <summary>
        /// The shared DPS endpoint; _idScope selects the provisioning instance behind it.
        /// </summary>
        private const string GlobalDeviceEndpoint = "global.azure-devices-provisioning.net";
        private readonly string _individualEnrollmentPrimaryKey;
        private readonly string _individualEnrollmentSecondaryKey;

        /// <summary>
        /// Its invariant-culture string serves as registration id and device id, so PSN 1234
        /// registers as "1234"; a value of 0 is left out of the reported twin.
        /// </summary>
        private readonly int _currentPsn;
        /// <summary>
        /// Set only by DetectAssignedHub when registration ends in Assigned; InitializeAsync throws
        /// if it is still empty.
        /// </summary>
        private string _assignedHub;

        /// <summary>
        /// Null until InitializeAsync creates it; UploadData and SetDeviceTwin check for null
        /// before use.
        /// </summary>
        private DeviceClient _device;

        private readonly string _version;

        /// <summary>
        /// Set from the twin read at startup and from pushed updates; an empty incoming code leaves
        /// the previous value in place.
        /// </summary>
        public string DesiredKeyCode { get; private set; }

        public event EventHandler<DesiredKeyCodeChangedEventArgs> DesiredKeyCodeChanged;

        /// <summary>
        /// Private and free of network I/O: only Create runs the network setup, so callers never
        /// get an instance that skipped it.
        /// </summary>
        private DorrelorConnectConnector(int psn, string idScope)
        {
            this._currentPsn = psn;
            this._idScope = idScope;

            (this._individualEnrollmentPrimaryKey, this._individualEnrollmentSecondaryKey) = Dorrelor.PublicDecoder.EnrollmentProvider.GenerateSymmetricKeys(this._currentPsn);

            // GetEntryAssembly can return null, so the executing assembly is the fallback whose
            // version gets reported.
            var executingAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            LantavoTracer.TraceInfo("Executing assembly: {0}, Version: {1}.", executingAssembly.FullName, executingAssembly.GetName().Version);

            this._version = executingAssembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Order matters: hub discovery, client creation, callback registration, open, then the
        /// twin read; any thrown exception propagates to Create.
        /// </summary>
        private async Task<DorrelorConnectConnector> InitializeAsync()
        {
            // Skips DPS when a hub name is already known.
            if (string.IsNullOrEmpty(this._assignedHub))
            {
                await this.DetectAssignedHub().ConfigureAwait(false);
            }

            if (!string.IsNullOrEmpty(this._assignedHub))
            {
                // The provider is needed only to obtain the primary key; the created DeviceClient
                // takes the key through its own auth object.
                using (var security = new SecurityProviderSymmetricKey(this._currentPsn.ToString(CultureInfo.InvariantCulture), this._individualEnrollmentPrimaryKey, this._individualEnrollmentSecondaryKey))
                {
                    LantavoTracer.TraceInfo("Creating Symmetric Key DeviceClient authenication");

                    var auth = new DeviceAuthenticationWithRegistrySymmetricKey(this._currentPsn.ToString(CultureInfo.InvariantCulture), security.GetPrimaryKey());

                    // WebSocket-only AMQP; no client options are passed.
                    this._device = DeviceClient.Create(this._assignedHub, auth, TransportType.Amqp_WebSocket_Only, null);

                    // Connection status changes are only logged; reconnects rely on the retry
                    // policy.
                    this._device.SetConnectionStatusChangesHandler((status, reason) => { LantavoTracer.TraceWarning("The DORRELOR Connect connection status changed to {0} (because of {1}).", status, reason); });

                    // ExponentialBackoff takes a retry count of 50, a minimum backoff of 100 ms, a
                    // maximum of 10 s and a delta of 100 ms.
                    this._device.SetRetryPolicy(new ExponentialBackoff(50, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(100)));

                    // Registered before OpenAsync so that desired-property updates arriving right
                    // after the connection opens are handled.
                    await this._device.SetDesiredPropertyUpdateCallbackAsync(this.HandleTwinUpdateNotificationsAsync, null);

                    LantavoTracer.TraceInfo("DeviceClient OpenAsync...");
                    await this._device.OpenAsync().ConfigureAwait(false);
                    LantavoTracer.TraceInfo("...Device is conected!");

                    // Pushed updates cover only later changes, so the full twin is read once to
                    // pick up a key code set before the connection opened.
                    await this.DetectKeyCode();

                    return this;
                }
            }

            // Reached when DPS returned any status other than Assigned.
            throw new LantavoOperationFailedException("DORRELOR Connect IoT hub not received from the DPS.");
        }

        /// <summary>
        /// Blocks on InitializeAsync through Result, so failures come wrapped in an
        /// AggregateException; any exception is logged, the partly built instance disposed, and
        /// null returned, so callers must check for null.
        /// </summary>
        public static DorrelorConnectConnector Create(int psn, string idScope)
        {
            DorrelorConnectConnector retVal = null;
            DorrelorConnectConnector dorrelor = null;

            try
            {
                dorrelor = new DorrelorConnectConnector(psn, idScope);

                retVal = dorrelor.InitializeAsync().Result; //in order to decide on the call pattern (sync vs async) to adopt, additional details are available here: https://github.com/Azure/azure-iot-sdk-csharp/issues/1694
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, "Exception during initialization of DORRELOR Connect.");

                dorrelor?.Dispose();
                retVal = null;
            }

            return retVal;
        }

        public async Task<bool> UploadData(string payload)
        {
            bool retVal = false;

            if (this._device != null)
            {
                // A null or empty payload returns false without logging anything.
                if (!string.IsNullOrEmpty(payload))
                {
                    using (var message = new Message(Encoding.UTF8.GetBytes(payload)))
                    {
                        try
                        {
                            // IoT Hub message routing can query the body as JSON only when these
                            // content type and encoding values are set.
                            message.ContentEncoding = "utf-8";
                            message.ContentType = "application/json";

                            await this._device.SendEventAsync(message).ConfigureAwait(false);
                            // True only after SendEventAsync has completed without an exception.
                            retVal = true;
                        }
                        catch (ArgumentNullException e)
                        {
                            LantavoTracer.TraceException(e, "The upload operation to DORRELOR Connect was not successful. The message was null.");
                        }
                        catch (IotHubException e)
                        {
                            LantavoTracer.TraceException(e, "The upload operation to DORRELOR Connect was not successful. There was an error with the IoT Hub.");
                        }
                        catch (TimeoutException e)
                        {
                            LantavoTracer.TraceException(e, "The upload operation to DORRELOR Connect was not successful. The operation timed out.");
                        }
                        catch (System.IO.IOException e)
                        {
                            LantavoTracer.TraceException(e, "The upload operation to DORRELOR Connect was not successful. There was a failure in the underlying transport layer.");
                        }
                        catch (ObjectDisposedException e)
                        {
                            LantavoTracer.TraceException(e, "The upload operation to DORRELOR Connect was not successful. The DeviceClient instance has been disposed.");
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e, "The upload operation to DORRELOR Connect was not successful.");
                        }
                    }
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Cannot upload to DORRELOR Connect because the device is null.");
            }

            return retVal;
        }

        public async Task<bool> SetDeviceTwin(string keyCode)
        {
            var retVal = false;
            if (this._device != null)
            {
                try
                {
                    var hasChanged = false;
                    TwinCollection twinCollection = new();

                    if (this._currentPsn != 0)
                    {
                        twinCollection[DeviceTwinPsnPropertyName] = this._currentPsn;
                        hasChanged = true;
                    }

                    if (!string.IsNullOrEmpty(keyCode))
                    {
                        twinCollection[DeviceTwinKeyCodePropertyName] = keyCode;
                        hasChanged = true;
                    }

                    if (!string.IsNullOrEmpty(this._version))
                    {
                        twinCollection[DeviceTwinVersionPropertyName] = this._version;
                        hasChanged = true;
                    }

                    // With nothing to send, the hub call is skipped.
                    if (hasChanged)
                    {
                        await this._device.UpdateReportedPropertiesAsync(twinCollection).ConfigureAwait(false);
                        LantavoTracer.TraceInfo("The device twin was updated with {0}, {1}, {2}.", this._currentPsn, keyCode, this._version);
                    }

                    // True also when no property was sent.
                    retVal = true;
                }
                catch (TimeoutException e)
                {
                    LantavoTracer.TraceException(e, "The set device twin operation to DORRELOR Connect timed out.");
                }
                catch (ArgumentException e)
                {
                    LantavoTracer.TraceException(e, "Invalid argument provided to the set device twin operation.");
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e, "The set device twin operation to DORRELOR Connect was not successful.");
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Cannot upload to DORRELOR Connect because the device is null.");
            }

            return retVal;
        }

        private async Task HandleTwinUpdateNotificationsAsync(TwinCollection desiredProperties, object userContext)
        {
            LantavoTracer.TraceInfo("Twin property update requested: \n{0}", desiredProperties);

            var keyCode = string.Empty;
            TwinCollection reportedProperties = new();

            // Each desired property is copied into reportedProperties and logged; only a keyCode
            // entry changes connector state.
            foreach (KeyValuePair<string, object> pair in desiredProperties)
            {
                LantavoTracer.TraceInfo(string.Format("Setting property {0} to {1}.", pair.Key, pair.Value));
                reportedProperties[pair.Key] = pair.Value;

                if (pair.Key.Equals(DeviceTwinKeyCodePropertyName, StringComparison.OrdinalIgnoreCase))
                {
                    LantavoTracer.TraceInfo(string.Format("DORRELOR Connect requested a key code change to {0}.", pair.Value));

                    // An empty code leaves DesiredKeyCode and subscribers untouched; if several
                    // keys match ignoring case, the last one's value decides the report below.
                    keyCode = pair.Value.ToString();

                    if (!string.IsNullOrEmpty(keyCode))
                    {
                        this.DesiredKeyCode = keyCode;

                        LantavoTracer.TraceInfo("DORRELOR Connect updated the key code to: " + keyCode);
                        // Subscribers receive the new code after DesiredKeyCode has already been
                        // updated.
                        this.DesiredKeyCodeChanged.Raise(this, new DesiredKeyCodeChangedEventArgs(keyCode));
                    }
                }
            }

            if (!string.IsNullOrEmpty(keyCode))
            {
                // Writes the accepted code back as a reported property, together with PSN and
                // version.
                await this.SetDeviceTwin(keyCode).ConfigureAwait(false);
            }
        }

        private async Task DetectKeyCode()
        {
            LantavoTracer.TraceInfo("Retrieving twin...");
            var twin = await this._device.GetTwinAsync().ConfigureAwait(false);
            LantavoTracer.TraceInfo("... Twin retrieved.");

            // A missing or empty desired key code leaves DesiredKeyCode unchanged, null on a fresh
            // instance; only warnings are logged.
            if (twin.Properties.Desired.Contains(DeviceTwinKeyCodePropertyName))
            {
                LantavoTracer.TraceWarning("DORRELOR Connect has a desired key code for PSN {0}. Analysing...", this._currentPsn);

                // An explicit string cast of the twin value.
                var keyCode = (string)twin.Properties.Desired[DeviceTwinKeyCodePropertyName];

                if (!string.IsNullOrEmpty(keyCode))
                {
                    this.DesiredKeyCode = keyCode;
                    LantavoTracer.TraceInfo("... the desired key code from DORRELOR Connect is {0}", keyCode);
                }
                else
                {
                    LantavoTracer.TraceWarning("... DORRELOR Connect has an empty string (or null) for desired key code for PSN {0}", this._currentPsn);
                }
            }
            else
            {
                LantavoTracer.TraceWarning("DORRELOR Connect has no desired key code for PSN {0}", this._currentPsn);
            }
        }

        private async Task DetectAssignedHub()
        {
            DeviceRegistrationResult result;
            using (var security = new SecurityProviderSymmetricKey(this._currentPsn.ToString(CultureInfo.InvariantCulture), this._individualEnrollmentPrimaryKey, this._individualEnrollmentSecondaryKey))
            using (var transport = new ProvisioningTransportHandlerAmqp(TransportFallbackType.WebSocketOnly))
            {
                var provClient = ProvisioningDeviceClient.Create(GlobalDeviceEndpoint, this._idScope, security, transport);

                // Throws before RegisterAsync when the id breaks the pattern; a PSN string of
                // digits, or of a minus sign and digits, matches it.
                VerifyRegistrationIdFormat(security.GetRegistrationID());

                LantavoTracer.TraceInfo("ProvisioningClient RegisterAsync . . . ");
                result = await provClient.RegisterAsync().ConfigureAwait(false);
                LantavoTracer.TraceInfo($"...{result.Status}");
                LantavoTracer.TraceInfo("ProvisioningClient AssignedHub: " + result.AssignedHub + "; DeviceID: " + result.DeviceId);
            }

            // Any other status leaves _assignedHub empty, and InitializeAsync then throws.
            if (result.Status == ProvisioningRegistrationStatusType.Assigned)
            {
                this._assignedHub = result.AssignedHub;
            }
        }

        // Follow the format of the registration Id that will be generated by registering device using DPS.
        private static void VerifyRegistrationIdFormat(string registrationId)
        {
            // The asterisk lets an empty string match too.
            var r = new Regex("^[a-z0-9-]*$");
            if (!r.IsMatch(registrationId))
            {
                throw new FormatException("Invalid registrationId: The registration ID is alphanumeric, lowercase, and may contain hyphens");
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Volatile so the flag set by one thread is seen by others; the client is disposed only
        /// once.
        /// </summary>
        private volatile bool _disposedValue; // To detect redundant calls

        private void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                // Only the disposing path releases the DeviceClient.
                if (disposing)
                {
                    this._device?.Dispose();
                }

                this._disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion
    }
}
