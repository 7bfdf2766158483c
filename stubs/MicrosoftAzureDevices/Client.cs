// Stands in for the Azure IoT device client (Microsoft.Azure.Devices.Client), which cannot be had here:
// there is no network, so the client keeps the device twin (desired and reported properties) in memory,
// takes the events it is given and answers the calls as the SDK reports them.
namespace Microsoft.Azure.Devices.Client
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Azure.Devices.Shared;

    /// <summary>The transports of the device client.</summary>
    public enum TransportType
    {
        /// <summary>AMQP over web sockets only.</summary>
        Amqp_WebSocket_Only,
    }

    /// <summary>The state of the device client's connection.</summary>
    public enum ConnectionStatus
    {
        /// <summary>Disconnected.</summary>
        Disconnected,

        /// <summary>Connected.</summary>
        Connected,
    }

    /// <summary>Why the connection state changed.</summary>
    public enum ConnectionStatusChangeReason
    {
        /// <summary>The connection was opened.</summary>
        Connection_Ok,

        /// <summary>The client closed the connection.</summary>
        Client_Close,
    }

    /// <summary>Called when the connection state changes.</summary>
    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);

    /// <summary>Called when the service changes the desired properties.</summary>
    public delegate Task DesiredPropertyUpdateCallback(TwinCollection desiredProperties, object userContext);

    /// <summary>How a device authenticates with its hub.</summary>
    public interface IAuthenticationMethod
    {
    }

    /// <summary>Decides whether and when a failed operation is tried again.</summary>
    public interface IRetryPolicy
    {
    }

    /// <summary>Options of the device client.</summary>
    public class ClientOptions
    {
    }

    /// <summary>Authenticates a device by its ID and a symmetric key.</summary>
    public class DeviceAuthenticationWithRegistrySymmetricKey : IAuthenticationMethod
    {
        /// <summary>Creates the authentication; the key must be base64.</summary>
        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            if (deviceId == null || key == null)
            {
                throw new ArgumentNullException(deviceId == null ? nameof(deviceId) : nameof(key));
            }

            Convert.FromBase64String(key);
        }
    }

    /// <summary>Retries with waits that grow exponentially.</summary>
    public class ExponentialBackoff : IRetryPolicy
    {
        /// <summary>Creates the policy.</summary>
        public ExponentialBackoff(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff)
        {
        }
    }

    /// <summary>A message sent to the hub.</summary>
    public sealed class Message : IDisposable
    {
        private readonly byte[] _bytes;

        /// <summary>Creates a message with the given body.</summary>
        public Message(byte[] byteArray)
        {
            _bytes = byteArray ?? throw new ArgumentNullException(nameof(byteArray));
        }

        /// <summary>Gets or sets the body's encoding.</summary>
        public string ContentEncoding { get; set; }

        /// <summary>Gets or sets the body's content type.</summary>
        public string ContentType { get; set; }

        /// <summary>Lets go of the message.</summary>
        public void Dispose()
        {
        }

        /// <summary>The body as text.</summary>
        public override string ToString() => Encoding.UTF8.GetString(_bytes);
    }

    /// <summary>The device's link to its hub.</summary>
    public sealed class DeviceClient : IDisposable
    {
        private readonly Twin _twin = new Twin();
        private ConnectionStatusChangesHandler _statusChangesHandler;
        private bool _open;
        private bool _disposed;

        private DeviceClient()
        {
        }

        /// <summary>Creates the client of a device in the given hub.</summary>
        public static DeviceClient Create(string hostname, IAuthenticationMethod authenticationMethod, TransportType transportType, ClientOptions options = null)
        {
            if (string.IsNullOrEmpty(hostname) || authenticationMethod == null)
            {
                throw new ArgumentNullException(string.IsNullOrEmpty(hostname) ? nameof(hostname) : nameof(authenticationMethod));
            }

            return new DeviceClient();
        }

        /// <summary>Sets the handler of connection state changes.</summary>
        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            _statusChangesHandler = statusChangesHandler;
        }

        /// <summary>Sets the retry policy.</summary>
        public void SetRetryPolicy(IRetryPolicy retryPolicy)
        {
        }

        /// <summary>Sets the callback for desired property changes; the stand-in has no service that changes them.</summary>
        public Task SetDesiredPropertyUpdateCallbackAsync(DesiredPropertyUpdateCallback callback, object userContext)
        {
            CheckDisposed();
            return Task.CompletedTask;
        }

        /// <summary>Opens the connection.</summary>
        public Task OpenAsync()
        {
            CheckDisposed();
            if (!_open)
            {
                _open = true;
                _statusChangesHandler?.Invoke(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
            }

            return Task.CompletedTask;
        }

        /// <summary>Sends an event to the hub.</summary>
        public Task SendEventAsync(Message message)
        {
            CheckDisposed();
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            return OpenAsync();
        }

        /// <summary>Gives the device twin.</summary>
        public Task<Twin> GetTwinAsync()
        {
            CheckDisposed();
            return Task.FromResult(_twin);
        }

        /// <summary>Adds the given reported properties to the twin.</summary>
        public Task UpdateReportedPropertiesAsync(TwinCollection reportedProperties)
        {
            CheckDisposed();
            _twin.Properties.Reported.Merge(reportedProperties ?? throw new ArgumentNullException(nameof(reportedProperties)));
            return Task.CompletedTask;
        }

        /// <summary>Closes the connection.</summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_open)
                {
                    _statusChangesHandler?.Invoke(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Client_Close);
                }
            }
        }

        private void CheckDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(DeviceClient));
            }
        }
    }
}

namespace Microsoft.Azure.Devices.Client.Exceptions
{
    using System;

    /// <summary>An error the hub reported.</summary>
    public class IotHubException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public IotHubException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.Azure.Devices.Client.Transport
{
    /// <summary>The transports of the device client live here in the SDK; the connector uses none of them directly.</summary>
    internal static class TransportNamespace
    {
    }
}
