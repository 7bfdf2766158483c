// Stands in for the Azure IoT device SDK (Microsoft.Azure.Devices.Shared), which cannot be had here:
// the device twin's property collections, kept in memory, and the symmetric key security provider.
namespace Microsoft.Azure.Devices.Shared
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>Which transport the provisioning client may fall back to.</summary>
    public enum TransportFallbackType
    {
        /// <summary>TCP, then web sockets.</summary>
        TcpWithWebSocketFallback,

        /// <summary>Web sockets only.</summary>
        WebSocketOnly,

        /// <summary>TCP only.</summary>
        TcpOnly,
    }

    /// <summary>A collection of twin properties (JSON), enumerated as name and value pairs.</summary>
    public class TwinCollection : IEnumerable
    {
        private readonly JObject _properties = new JObject();

        /// <summary>Gets or sets a property; a JSON value is given as its plain value.</summary>
        /// <param name="propertyName">The name of the property.</param>
        public object this[string propertyName]
        {
            get => Plain(_properties[propertyName]);
            set => _properties[propertyName] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        /// <summary>Gives whether the collection has a property of that name.</summary>
        /// <param name="propertyName">The name of the property.</param>
        public bool Contains(string propertyName) => _properties.ContainsKey(propertyName);

        /// <summary>Enumerates the properties as name and value pairs.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, JToken> property in _properties)
            {
                yield return new KeyValuePair<string, object>(property.Key, Plain(property.Value));
            }
        }

        /// <summary>The properties as JSON.</summary>
        public override string ToString() => _properties.ToString();

        internal void Merge(TwinCollection other)
        {
            _properties.Merge(other._properties);
        }

        private static object Plain(JToken token) => token is JValue value ? value.Value : token;
    }

    /// <summary>The desired and reported properties of a device twin.</summary>
    public class TwinProperties
    {
        /// <summary>Gets or sets the properties the service wants.</summary>
        public TwinCollection Desired { get; set; } = new TwinCollection();

        /// <summary>Gets or sets the properties the device reported.</summary>
        public TwinCollection Reported { get; set; } = new TwinCollection();
    }

    /// <summary>A device twin.</summary>
    public class Twin
    {
        /// <summary>Gets or sets the twin's properties.</summary>
        public TwinProperties Properties { get; set; } = new TwinProperties();
    }

    /// <summary>What identifies a device to the provisioning service.</summary>
    public abstract class SecurityProvider : IDisposable
    {
        /// <summary>Gives the registration ID.</summary>
        public abstract string GetRegistrationID();

        /// <summary>Lets go of the provider.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Identifies a device by its registration ID and symmetric keys.</summary>
    public class SecurityProviderSymmetricKey : SecurityProvider
    {
        private readonly string _registrationId;
        private readonly string _primaryKey;

        /// <summary>Creates the provider.</summary>
        public SecurityProviderSymmetricKey(string registrationId, string primaryKey, string secondaryKey)
        {
            _registrationId = registrationId;
            _primaryKey = primaryKey;
        }

        /// <inheritdoc/>
        public override string GetRegistrationID() => _registrationId;

        /// <summary>Gives the primary key.</summary>
        public string GetPrimaryKey() => _primaryKey;
    }
}
