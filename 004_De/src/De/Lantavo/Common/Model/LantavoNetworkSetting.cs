namespace De.Lantavo.Common.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The network settings of the server machine (IPv4, IPv6, DNS, WINS, host name).
    /// </summary>
    [DataContract]
    public class LantavoNetworkSetting
    {
        private bool _isIpAddressObtainedAutomatically;
        private string _ipAddress;
        private string _subnetMask;
        private string _defaultGateway;
        private bool _isDnsServerObtainedAutomatically;
        private string _dnsServerAddress;
        private string _winsServerAddress;
        private string _macAddress;
        private string _hostName;
        private bool _isIpV6AddressObtainedAutomatically;
        private string _ipV6Address;
        private int _ipV6SubnetPrefixLength;
        private string _ipV6DefaultGateway;
        private bool _isIpV6DnsServerObtainedAutomatically;
        private string _ipV6DnsServerAddress;
        private string _ipV6AlternateDnsServerAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoNetworkSetting"/> class with its defaults.
        /// </summary>
        public LantavoNetworkSetting()
        {
            SetDefaults();
        }

        /// <summary>
        /// Gets or sets whether the IPv4 address comes from DHCP.
        /// </summary>
        [DataMember]
        public bool IsIpAddressObtainedAutomatically
        {
            get { return _isIpAddressObtainedAutomatically; }
            set { _isIpAddressObtainedAutomatically = value; }
        }

        /// <summary>
        /// Gets or sets the IPv4 address.
        /// </summary>
        [DataMember]
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        /// <summary>
        /// Gets or sets the IPv4 subnet mask.
        /// </summary>
        [DataMember]
        public string SubnetMask
        {
            get { return _subnetMask; }
            set { _subnetMask = value; }
        }

        /// <summary>
        /// Gets or sets the IPv4 default gateway.
        /// </summary>
        [DataMember]
        public string DefaultGateway
        {
            get { return _defaultGateway; }
            set { _defaultGateway = value; }
        }

        /// <summary>
        /// Gets or sets whether the DNS server comes from DHCP.
        /// </summary>
        [DataMember]
        public bool IsDnsServerObtainedAutomatically
        {
            get { return _isDnsServerObtainedAutomatically; }
            set { _isDnsServerObtainedAutomatically = value; }
        }

        /// <summary>
        /// Gets or sets the IPv4 DNS server.
        /// </summary>
        [DataMember]
        public string DnsServerAddress
        {
            get { return _dnsServerAddress; }
            set { _dnsServerAddress = value; }
        }

        /// <summary>
        /// Gets or sets the WINS server.
        /// </summary>
        [DataMember]
        public string WinsServerAddress
        {
            get { return _winsServerAddress; }
            set { _winsServerAddress = value; }
        }

        /// <summary>
        /// Gets or sets the MAC address.
        /// </summary>
        [DataMember]
        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        [DataMember]
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        /// <summary>
        /// Gets or sets whether the IPv6 address comes from DHCP.
        /// </summary>
        [DataMember]
        public bool IsIpV6AddressObtainedAutomatically
        {
            get { return _isIpV6AddressObtainedAutomatically; }
            set { _isIpV6AddressObtainedAutomatically = value; }
        }

        /// <summary>
        /// Gets or sets the IPv6 address.
        /// </summary>
        [DataMember]
        public string IpV6Address
        {
            get { return _ipV6Address; }
            set { _ipV6Address = value; }
        }

        /// <summary>
        /// Gets or sets the IPv6 subnet prefix length.
        /// </summary>
        [DataMember]
        public int IpV6SubnetPrefixLength
        {
            get { return _ipV6SubnetPrefixLength; }
            set { _ipV6SubnetPrefixLength = value; }
        }

        /// <summary>
        /// Gets or sets the IPv6 default gateway.
        /// </summary>
        [DataMember]
        public string IpV6DefaultGateway
        {
            get { return _ipV6DefaultGateway; }
            set { _ipV6DefaultGateway = value; }
        }

        /// <summary>
        /// Gets or sets whether the IPv6 DNS servers come from DHCP.
        /// </summary>
        [DataMember]
        public bool IsIpV6DnsServerObtainedAutomatically
        {
            get { return _isIpV6DnsServerObtainedAutomatically; }
            set { _isIpV6DnsServerObtainedAutomatically = value; }
        }

        /// <summary>
        /// Gets or sets the preferred IPv6 DNS server.
        /// </summary>
        [DataMember]
        public string IpV6DnsServerAddress
        {
            get { return _ipV6DnsServerAddress; }
            set { _ipV6DnsServerAddress = value; }
        }

        /// <summary>
        /// Gets or sets the alternate IPv6 DNS server.
        /// </summary>
        [DataMember]
        public string IpV6AlternateDnsServerAddress
        {
            get { return _ipV6AlternateDnsServerAddress; }
            set { _ipV6AlternateDnsServerAddress = value; }
        }

        /// <summary>
        /// Takes over the values of the given setting.
        /// </summary>
        /// <param name="setting">The setting to take the values from; null changes nothing.</param>
        /// <returns>Whether a value changed.</returns>
        public bool Merge(LantavoNetworkSetting setting)
        {
            if (setting == null)
            {
                return false;
            }

            bool changed = false;
            if (!Equals(IsIpAddressObtainedAutomatically, setting.IsIpAddressObtainedAutomatically))
            {
                IsIpAddressObtainedAutomatically = setting.IsIpAddressObtainedAutomatically;
                changed = true;
            }
            if (!Equals(IpAddress, setting.IpAddress))
            {
                IpAddress = setting.IpAddress;
                changed = true;
            }
            if (!Equals(SubnetMask, setting.SubnetMask))
            {
                SubnetMask = setting.SubnetMask;
                changed = true;
            }
            if (!Equals(DefaultGateway, setting.DefaultGateway))
            {
                DefaultGateway = setting.DefaultGateway;
                changed = true;
            }
            if (!Equals(IsDnsServerObtainedAutomatically, setting.IsDnsServerObtainedAutomatically))
            {
                IsDnsServerObtainedAutomatically = setting.IsDnsServerObtainedAutomatically;
                changed = true;
            }
            if (!Equals(DnsServerAddress, setting.DnsServerAddress))
            {
                DnsServerAddress = setting.DnsServerAddress;
                changed = true;
            }
            if (!Equals(WinsServerAddress, setting.WinsServerAddress))
            {
                WinsServerAddress = setting.WinsServerAddress;
                changed = true;
            }
            if (!Equals(MacAddress, setting.MacAddress))
            {
                MacAddress = setting.MacAddress;
                changed = true;
            }
            if (!Equals(HostName, setting.HostName))
            {
                HostName = setting.HostName;
                changed = true;
            }
            if (!Equals(IsIpV6AddressObtainedAutomatically, setting.IsIpV6AddressObtainedAutomatically))
            {
                IsIpV6AddressObtainedAutomatically = setting.IsIpV6AddressObtainedAutomatically;
                changed = true;
            }
            if (!Equals(IpV6Address, setting.IpV6Address))
            {
                IpV6Address = setting.IpV6Address;
                changed = true;
            }
            if (!Equals(IpV6SubnetPrefixLength, setting.IpV6SubnetPrefixLength))
            {
                IpV6SubnetPrefixLength = setting.IpV6SubnetPrefixLength;
                changed = true;
            }
            if (!Equals(IpV6DefaultGateway, setting.IpV6DefaultGateway))
            {
                IpV6DefaultGateway = setting.IpV6DefaultGateway;
                changed = true;
            }
            if (!Equals(IsIpV6DnsServerObtainedAutomatically, setting.IsIpV6DnsServerObtainedAutomatically))
            {
                IsIpV6DnsServerObtainedAutomatically = setting.IsIpV6DnsServerObtainedAutomatically;
                changed = true;
            }
            if (!Equals(IpV6DnsServerAddress, setting.IpV6DnsServerAddress))
            {
                IpV6DnsServerAddress = setting.IpV6DnsServerAddress;
                changed = true;
            }
            if (!Equals(IpV6AlternateDnsServerAddress, setting.IpV6AlternateDnsServerAddress))
            {
                IpV6AlternateDnsServerAddress = setting.IpV6AlternateDnsServerAddress;
                changed = true;
            }
            if (changed)
            {
                MergeChangedProperties?.Invoke(this, EventArgs.Empty);
            }
            return changed;
        }

        /// <summary>
        /// Occurs when <see cref="Merge"/> changed a value.
        /// </summary>
        public event EventHandler MergeChangedProperties;

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            _isIpAddressObtainedAutomatically = false;
            _ipAddress = string.Empty;
            _subnetMask = string.Empty;
            _defaultGateway = string.Empty;
            _isDnsServerObtainedAutomatically = false;
            _dnsServerAddress = string.Empty;
            _winsServerAddress = string.Empty;
            _macAddress = string.Empty;
            _hostName = string.Empty;
            _isIpV6AddressObtainedAutomatically = false;
            _ipV6Address = string.Empty;
            _ipV6SubnetPrefixLength = 0;
            _ipV6DefaultGateway = string.Empty;
            _isIpV6DnsServerObtainedAutomatically = false;
            _ipV6DnsServerAddress = string.Empty;
            _ipV6AlternateDnsServerAddress = string.Empty;
        }
    }
}
