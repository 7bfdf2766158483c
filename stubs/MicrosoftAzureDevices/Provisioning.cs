// Stands in for the Azure IoT device provisioning client (Microsoft.Azure.Devices.Provisioning.Client),
// which cannot be had here: there is no network, so a registration is answered locally and assigns the
// device to the local stand-in hub.
namespace Microsoft.Azure.Devices.Provisioning.Client
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.Azure.Devices.Provisioning.Client.Transport;
    using Microsoft.Azure.Devices.Shared;

    /// <summary>The state of a device's registration.</summary>
    public enum ProvisioningRegistrationStatusType
    {
        /// <summary>Not assigned.</summary>
        Unassigned,

        /// <summary>Being assigned.</summary>
        Assigning,

        /// <summary>Assigned to a hub.</summary>
        Assigned,

        /// <summary>Failed.</summary>
        Failed,

        /// <summary>Disabled.</summary>
        Disabled,
    }

    /// <summary>The result of a registration.</summary>
    public class DeviceRegistrationResult
    {
        /// <summary>Gets the state of the registration.</summary>
        public ProvisioningRegistrationStatusType Status { get; internal set; }

        /// <summary>Gets the hub the device is assigned to.</summary>
        public string AssignedHub { get; internal set; }

        /// <summary>Gets the device ID in the hub.</summary>
        public string DeviceId { get; internal set; }
    }

    /// <summary>Registers a device with the provisioning service.</summary>
    public class ProvisioningDeviceClient
    {
        private readonly string _idScope;
        private readonly SecurityProvider _security;

        private ProvisioningDeviceClient(string idScope, SecurityProvider security)
        {
            _idScope = idScope;
            _security = security;
        }

        /// <summary>Creates the client.</summary>
        public static ProvisioningDeviceClient Create(string globalDeviceEndpoint, string idScope, SecurityProvider securityProvider, ProvisioningTransportHandler transport)
        {
            if (securityProvider == null || transport == null)
            {
                throw new ArgumentNullException(securityProvider == null ? nameof(securityProvider) : nameof(transport));
            }

            return new ProvisioningDeviceClient(idScope, securityProvider);
        }

        /// <summary>Registers the device; here it is assigned to the local hub unless the ID scope is empty.</summary>
        public Task<DeviceRegistrationResult> RegisterAsync()
        {
            var assigned = !string.IsNullOrEmpty(_idScope);
            return Task.FromResult(new DeviceRegistrationResult
            {
                Status = assigned ? ProvisioningRegistrationStatusType.Assigned : ProvisioningRegistrationStatusType.Failed,
                AssignedHub = assigned ? "localhost" : null,
                DeviceId = _security.GetRegistrationID(),
            });
        }
    }
}

namespace Microsoft.Azure.Devices.Provisioning.Client.Transport
{
    using System;
    using Microsoft.Azure.Devices.Shared;

    /// <summary>A transport of the provisioning client.</summary>
    public abstract class ProvisioningTransportHandler : IDisposable
    {
        /// <summary>Lets go of the transport.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The AMQP transport of the provisioning client.</summary>
    public class ProvisioningTransportHandlerAmqp : ProvisioningTransportHandler
    {
        /// <summary>Creates the transport.</summary>
        public ProvisioningTransportHandlerAmqp(TransportFallbackType transportFallbackType)
        {
        }
    }
}
