namespace De.Lantavo.Common.SystemTool
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    using De.Lantavo.Common.Model;

    /// <summary>
    /// The network state of the connected adapter of this machine, read when created, and the WMI
    /// calls that change it. Where WMI is not there, a change ends in <see cref="LantavoWmiResult.Error"/>.
    /// </summary>
    public class LantavoNetworkInfo
    {
        private const uint _wmiSuccess = 0;
        private const uint _wmiSuccessRebootRequired = 1;
        private const uint _wmiAccessDenied = 5;
        private const uint _wmiAccessDeniedAdapter = 91;
        private const uint _wmiNoChange = 2691;

        private readonly int _interfaceIndex = -1;

        /// <summary>
        /// Reads the state of the first adapter that is up and not the loopback.
        /// </summary>
        public LantavoNetworkInfo()
        {
            HostName = Dns.GetHostName();
            IpAddresses = new List<IPAddress>();
            SubnetMasks = new List<IPAddress>();
            Gateways = new List<IPAddress>();
            NameServers = new List<IPAddress>();
            WinsServers = new List<IPAddress>();
            MacAddress = string.Empty;

            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (adapter == null)
            {
                LantavoTracer.TraceWarning("No connected network adapter found.");
                return;
            }

            IPInterfaceProperties properties = adapter.GetIPProperties();
            MacAddress = string.Join("-", adapter.GetPhysicalAddress().GetAddressBytes().Select(x => x.ToString("X2", CultureInfo.InvariantCulture)));
            foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
            {
                if (unicast.Address.AddressFamily == AddressFamily.InterNetworkV6 && unicast.Address.IsIPv6LinkLocal)
                {
                    continue;
                }
                IpAddresses.Add(unicast.Address);
                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork && unicast.IPv4Mask != null)
                {
                    SubnetMasks.Add(unicast.IPv4Mask);
                }
            }
            Gateways.AddRange(properties.GatewayAddresses.Select(x => x.Address));
            NameServers.AddRange(properties.DnsAddresses);
            WinsServers.AddRange(properties.WinsServersAddresses);

            try
            {
                IPv4InterfaceProperties ipv4 = properties.GetIPv4Properties();
                DhcpEnabled = ipv4 != null && ipv4.IsDhcpEnabled;
                _interfaceIndex = ipv4?.Index ?? -1;
            }
            catch (Exception ex) when (ex is NetworkInformationException || ex is PlatformNotSupportedException || ex is NotImplementedException)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            DnsObtainedAutomatically = DhcpEnabled && properties.DhcpServerAddresses.Count > 0;

            try
            {
                int subnetPrefix = 0;
                bool ipDhcp = false;
                bool dnsDhcp = false;
                LantavoNetworkHelper.IPV6Info(ref subnetPrefix, ref ipDhcp, ref dnsDhcp);
                IpV6SubnetPrefixLength = subnetPrefix;
                IpV6DhcpEnabled = ipDhcp;
                IpV6DnsObtainedAutomatically = dnsDhcp;
            }
            catch (Exception ex) when (IsWmiMissing(ex))
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        /// <summary>Gets whether the IPv4 address comes from DHCP.</summary>
        public bool DhcpEnabled { get; }

        /// <summary>Gets whether the DNS servers come from DHCP.</summary>
        public bool DnsObtainedAutomatically { get; }

        /// <summary>Gets the MAC address.</summary>
        public string MacAddress { get; }

        /// <summary>Gets the host name.</summary>
        public string HostName { get; }

        /// <summary>Gets the addresses of the adapter (IPv4 and global IPv6).</summary>
        public List<IPAddress> IpAddresses { get; }

        /// <summary>Gets the IPv4 subnet masks.</summary>
        public List<IPAddress> SubnetMasks { get; }

        /// <summary>Gets the gateways.</summary>
        public List<IPAddress> Gateways { get; }

        /// <summary>Gets the DNS servers.</summary>
        public List<IPAddress> NameServers { get; }

        /// <summary>Gets the WINS servers.</summary>
        public List<IPAddress> WinsServers { get; }

        /// <summary>Gets the IPv6 subnet prefix length.</summary>
        public int IpV6SubnetPrefixLength { get; }

        /// <summary>Gets whether the IPv6 address comes from DHCP.</summary>
        public bool IpV6DhcpEnabled { get; }

        /// <summary>Gets whether the IPv6 DNS servers come from DHCP.</summary>
        public bool IpV6DnsObtainedAutomatically { get; }

        /// <summary>Lets the adapter take its IPv4 address from DHCP.</summary>
        public LantavoWmiResult ActivateDhcp()
        {
            return InvokeAdapterMethod("EnableDHCP", null);
        }

        /// <summary>Gives the adapter a static IPv4 address.</summary>
        /// <param name="ipAddress">The address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        public LantavoWmiResult SetStaticIp(IPAddress ipAddress, IPAddress subnetMask)
        {
            return InvokeAdapterMethod("EnableStatic", new Dictionary<string, object>
            {
                { "IPAddress", new[] { ipAddress.ToString() } },
                { "SubnetMask", new[] { subnetMask.ToString() } },
            });
        }

        /// <summary>Sets the gateways of the adapter.</summary>
        /// <param name="gateways">The gateways; an empty list clears them.</param>
        public LantavoWmiResult SetGateways(IEnumerable<IPAddress> gateways)
        {
            string[] addresses = ToStrings(gateways);
            return InvokeAdapterMethod("SetGateways", new Dictionary<string, object>
            {
                { "DefaultIPGateway", addresses },
                { "GatewayCostMetric", addresses.Select(x => 1).ToArray() },
            });
        }

        /// <summary>Sets the DNS servers of the adapter.</summary>
        /// <param name="nameServers">The DNS servers; an empty list lets DHCP give them.</param>
        public LantavoWmiResult SetNameServers(IEnumerable<IPAddress> nameServers)
        {
            return InvokeAdapterMethod("SetDNSServerSearchOrder", new Dictionary<string, object>
            {
                { "DNSServerSearchOrder", ToStrings(nameServers) },
            });
        }

        /// <summary>Sets the WINS servers of the adapter (the first two are used).</summary>
        /// <param name="winsServers">The WINS servers.</param>
        public LantavoWmiResult SetWinsServers(IEnumerable<IPAddress> winsServers)
        {
            string[] addresses = ToStrings(winsServers);
            return InvokeAdapterMethod("SetWINSServer", new Dictionary<string, object>
            {
                { "WINSPrimaryServer", addresses.ElementAtOrDefault(0) ?? string.Empty },
                { "WINSSecondaryServer", addresses.ElementAtOrDefault(1) ?? string.Empty },
            });
        }

        /// <summary>Lets the adapter configure its IPv6 address itself.</summary>
        public static void ActivateIpV6Dhcp()
        {
            LantavoNetworkHelper.SetV6(1, new string[4]);
        }

        /// <summary>Gives the adapter a static IPv6 address.</summary>
        /// <param name="ipAddress">The address.</param>
        /// <param name="subnetPrefixLength">The subnet prefix length.</param>
        /// <param name="gateway">The gateway.</param>
        public static void SetStaticIpV6(IPAddress ipAddress, int subnetPrefixLength, IPAddress gateway)
        {
            LantavoNetworkHelper.SetV6(2, new[] { ipAddress + "/" + subnetPrefixLength.ToString(CultureInfo.InvariantCulture), gateway?.ToString(), null, null });
        }

        /// <summary>Sets the IPv6 DNS servers; an empty list lets the adapter obtain them.</summary>
        /// <param name="nameServers">The preferred and the alternate DNS server.</param>
        public static void SetIpV6NameServers(IEnumerable<IPAddress> nameServers)
        {
            string[] addresses = ToStrings(nameServers);
            if (addresses.Length == 0)
            {
                LantavoNetworkHelper.SetV6(3, new string[4]);
            }
            else
            {
                LantavoNetworkHelper.SetV6(4, new[] { null, null, addresses.ElementAtOrDefault(0), addresses.ElementAtOrDefault(1) });
            }
        }

        /// <summary>Renames this machine.</summary>
        /// <param name="hostName">The new host name.</param>
        /// <param name="userName">The user allowed to rename it in the domain, or null.</param>
        /// <param name="password">The password of that user, or null.</param>
        public static LantavoWmiResult SetHostName(string hostName, string userName, string password)
        {
            return InvokeComputerSystemMethod("Rename", new Dictionary<string, object>
            {
                { "Name", hostName },
                { "Password", password },
                { "UserName", userName },
            });
        }

        /// <summary>Restarts this machine.</summary>
        public static void Reboot()
        {
            InvokeWmi("SELECT * FROM Win32_OperatingSystem", "Win32Shutdown", new Dictionary<string, object> { { "Flags", 6 } });
        }

        /// <summary>Tells whether this machine is in a domain and the name of its domain or work-group.</summary>
        /// <returns>True and the domain, false and the work-group, or null when it cannot be told.</returns>
        public static (bool?, string) GetDomainInformation()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT PartOfDomain, Domain, Workgroup FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection systems = searcher.Get())
                {
                    foreach (ManagementBaseObject system in systems)
                    {
                        bool partOfDomain = (bool)system["PartOfDomain"];
                        return (partOfDomain, (string)(partOfDomain ? system["Domain"] : system["Workgroup"]));
                    }
                }
            }
            catch (Exception ex) when (IsWmiMissing(ex))
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            return (null, null);
        }

        /// <summary>Joins this machine to a domain or a work-group.</summary>
        /// <param name="domainOrWorkgroupName">The domain or work-group.</param>
        /// <param name="userName">The user allowed to join the domain.</param>
        /// <param name="password">The password of that user.</param>
        /// <param name="accountOu">The organizational unit of the machine account, or null.</param>
        public static LantavoWmiResult JoinDomainOrWorkgroup(string domainOrWorkgroupName, string userName, string password, string accountOu)
        {
            return InvokeComputerSystemMethod("JoinDomainOrWorkgroup", new Dictionary<string, object>
            {
                { "Name", domainOrWorkgroupName },
                { "Password", password },
                { "UserName", userName },
                { "AccountOU", accountOu },
                { "FJoinOptions", 3 },
            });
        }

        /// <summary>Takes this machine out of its domain.</summary>
        /// <param name="userName">The user allowed to leave the domain.</param>
        /// <param name="password">The password of that user.</param>
        public static LantavoWmiResult UnjoinDomainOrWorkgroup(string userName, string password)
        {
            return InvokeComputerSystemMethod("UnjoinDomainOrWorkgroup", new Dictionary<string, object>
            {
                { "Password", password },
                { "UserName", userName },
                { "FUnjoinOptions", 0 },
            });
        }

        private LantavoWmiResult InvokeAdapterMethod(string method, IDictionary<string, object> parameters)
        {
            return InvokeWmi(LantavoNewToolsPortable.InvariantFormat("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE InterfaceIndex = {0}", _interfaceIndex), method, parameters);
        }

        private static LantavoWmiResult InvokeComputerSystemMethod(string method, IDictionary<string, object> parameters)
        {
            return InvokeWmi("SELECT * FROM Win32_ComputerSystem", method, parameters);
        }

        /// <summary>
        /// Calls the method on the first object the query finds and maps its return value.
        /// </summary>
        private static LantavoWmiResult InvokeWmi(string query, string method, IDictionary<string, object> parameters)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection objects = searcher.Get())
                {
                    foreach (ManagementObject managementObject in objects)
                    {
                        using (ManagementBaseObject inParameters = parameters == null ? null : managementObject.GetMethodParameters(method))
                        {
                            foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                            {
                                inParameters[parameter.Key] = parameter.Value;
                            }
                            using (ManagementBaseObject result = managementObject.InvokeMethod(method, inParameters, null))
                            {
                                return ToWmiResult(Convert.ToUInt32(result?["ReturnValue"] ?? 0u, CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
                LantavoTracer.TraceWarning("WMI query '{0}' found nothing to call {1} on.", query, method);
            }
            catch (Exception ex) when (IsWmiMissing(ex))
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, "WMI method {0} failed.", method);
            }
            return LantavoWmiResult.Error;
        }

        private static LantavoWmiResult ToWmiResult(uint returnValue)
        {
            switch (returnValue)
            {
                case _wmiSuccess:
                case _wmiSuccessRebootRequired:
                    return LantavoWmiResult.Success;
                case _wmiNoChange:
                    return LantavoWmiResult.NoChange;
                case _wmiAccessDenied:
                case _wmiAccessDeniedAdapter:
                    return LantavoWmiResult.AccessDenied;
                default:
                    LantavoTracer.TraceWarning("WMI returned {0}.", returnValue);
                    return LantavoWmiResult.Error;
            }
        }

        private static bool IsWmiMissing(Exception ex)
        {
            return ex is ManagementException || ex is PlatformNotSupportedException || ex is NotImplementedException
                || ex is System.Runtime.InteropServices.COMException || ex is TypeInitializationException
                || ex is UnauthorizedAccessException || ex is System.IO.FileNotFoundException || ex is DllNotFoundException;
        }

        private static string[] ToStrings(IEnumerable<IPAddress> addresses)
        {
            return (addresses ?? Enumerable.Empty<IPAddress>()).Select(x => x.ToString()).ToArray();
        }
    }
}
