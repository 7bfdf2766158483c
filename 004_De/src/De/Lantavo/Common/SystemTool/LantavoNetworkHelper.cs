namespace De.Lantavo.Common.SystemTool
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// Contains helper methods related to network settings, e.g. IPv6.
    /// </summary>
    internal static class LantavoNetworkHelper
    {
        /// <summary>
        /// Gets or sets the IP gateway of interface.
        /// </summary>
        public static IPAddress IPv6Gateway { get; set; }

        /// <summary>
        /// Returns the index for the connected Ethernet adapter.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static int GetIPIndex()
        {
            // Stays 0 when no adapter reports NetConnectionStatus 2, and 0 is then returned.
            uint ipIndex = 0;

            // Get Connected Ethernet adapter Index
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter where NetConnectionStatus=2"))
            {
                using (var adapterList = searcher.Get())
                {
                    foreach (var adapter in adapterList)
                    {
                        // Only the first connected adapter the query returns is used, and its
                        // index is returned at once.
                        ipIndex = (uint)((ManagementObject)adapter).GetPropertyValue("InterfaceIndex");
                        // Convert.ToInt16 throws OverflowException for an index above 32767.
                        return Convert.ToInt16(ipIndex);
                    }
                }
            }

            // Reached only when the query found no connected adapter.
            return Convert.ToInt16(ipIndex);
        }

        /// <summary>
        /// Returns the IPV6 Link local address.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static IPAddress CurrentLinkLocalIPV6Address
        {
            get
            {
                // Looks up the host's own addresses by name. IPv4 and global IPv6 entries are
                // skipped.
                var hostName = Dns.GetHostName();
                foreach (var ip in Dns.GetHostAddresses(hostName))
                {
                    if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        // Returns LinkLocal address
                        if (ip.IsIPv6LinkLocal)
                        {
                            // The first link-local address in resolver order wins.
                            return ip;
                        }
                    }
                }

                // Null means the host has no link-local IPv6 address.
                return null;
            }
        }

        /// <summary>
        /// Gets the Info of IPV6- DHCP,StatelessDHCP,Autoconf,IpAddress,SubnetPrefixLength,DefaultGateway,PreferredDNSServer,AlternateDNSServer.
        /// </summary>
        /// <param name="subnetPrefix">Subnet Prefix Length.</param>
        /// <param name="ipDhcp">Indicates whether IPV6 address found by DHCP <c>true</c> or not <c>false</c>.</param>
        /// <param name="dnsDhcp">Indicates whether IPV6 address is found by DHCP receiver <c>true</c> or by registry <c>false</c>.</param>
        [ExcludeFromCodeCoverage]
        public static List<IPAddress> IPV6Info(ref int subnetPrefix, ref bool ipDhcp, ref bool dnsDhcp)
        {
            // The result always holds four entries in this order: address, first DNS, second DNS,
            // gateway. Any entry may be null.
            var ipv6SetInfo = new List<IPAddress>();
            // Slot 0 holds the address, slots 1 and 2 hold DNS servers, and slot 3 is the gateway
            // written by the gateway loop below.
            const int MaximumIPs = 4;
            var isIpOverFlow = false;
            var netInfoCollection = new IPAddress[MaximumIPs];
            var countDNS = 0;

            // Every adapter that is up and not loopback is scanned, so a later adapter overwrites
            // values taken from an earlier one.
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((adapter.OperationalStatus == OperationalStatus.Up)
                    && (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    var unicastCollection = adapter.GetIPProperties().UnicastAddresses;
                    var dnsAddresses = adapter.GetIPProperties().DnsAddresses;
                    // Reflects only the last adapter scanned.
                    dnsDhcp = GetIpV6DnsObtainedAutomatically(adapter.Id);

                    foreach (var unicast in unicastCollection)
                    {
                        if ((unicast.Address.AddressFamily == AddressFamily.InterNetworkV6)
                            && (unicast.Address.IsIPv6LinkLocal == false))
                        {
                            // The last non-link-local IPv6 address in the collection wins, and
                            // ipDhcp follows that same address.
                            netInfoCollection[0] = unicast.Address;
                            ipDhcp = unicast.PrefixOrigin == PrefixOrigin.Dhcp;
                        }
                    }

                    foreach (var dnsAddress in dnsAddresses)
                    {
                        if (dnsAddress.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            countDNS++;
                            // countDNS is counted across all adapters. The first two IPv6 DNS
                            // servers fill slots 1 and 2, and each further one only sets the
                            // overflow flag.
                            if (countDNS < MaximumIPs - 1)
                            {
                                netInfoCollection[countDNS] = dnsAddress;
                            }
                            else
                            {
                                isIpOverFlow = true;
                            }
                        }
                    }
                }
            }

            // countDNS still counts every DNS server seen, including the dropped ones.
            if (isIpOverFlow)
            {
                LantavoTracer.TraceWarning("Found {0} IPv6 addresses, but taking only the first {1}.", countDNS, MaximumIPs - 1);
            }

            // Third and Fourth Address SubnetPrefix GateWay
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration"))
            {
                using (var adapterList = searcher.Get())
                {
                    foreach (var nic in adapterList)
                    {
                        // WMI returns null for these arrays on adapters without IP configuration,
                        // hence the null checks.
                        var gateWay = (string[])nic["DefaultIPGateway"];
                        var prefix = (string[])nic["IPSubnet"];
                        if (gateWay != null)
                        {
                            foreach (var gate in gateWay)
                            {
                                // IPAddress.Parse throws FormatException if WMI returns a string
                                // that is not an address.
                                if (IPAddress.Parse(gate).AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    // The last IPv6 gateway over all adapters wins.
                                    netInfoCollection[MaximumIPs - 1] = IPAddress.Parse(gate);
                                    // Kept for SetV6, which deletes the default route through this
                                    // gateway.
                                    IPv6Gateway = IPAddress.Parse(gate);
                                }
                            }
                        }

                        if (prefix != null)
                        {
                            foreach (var leg in prefix)
                            {
                                // IPSubnet mixes dotted IPv4 masks with bare IPv6 prefix lengths,
                                // for example "64". Only entries without '.' or ':' are taken as a
                                // prefix.
                                if (!leg.Contains(".") && !leg.Contains(":"))
                                {
                                    // The last such entry over all adapters sets subnetPrefix.
                                    subnetPrefix = int.Parse(leg, CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }

                    ipv6SetInfo.Add(netInfoCollection[0]);
                    ipv6SetInfo.Add(netInfoCollection[1]);
                    ipv6SetInfo.Add(netInfoCollection[2]);
                    ipv6SetInfo.Add(netInfoCollection[MaximumIPs - 1]);
                }
            }

            return ipv6SetInfo;
        }

        /// <summary>
        /// Sets the IPV6 Fields.
        /// </summary>
        /// <param name="operation">Sets/unsets IPV6 static address based on operation flag.</param>
        /// <param name="v6Info">IPV6 string.</param>
        [ExcludeFromCodeCoverage]
        public static void SetV6(int operation, string[] v6Info)
        {
            string result;
            // Looked up once and reused as the interface argument in every netsh command.
            var connected = GetIPIndex();

            // IPV6 configuration start
            var info = CreateProcessStartInfo();

            // The commands run once, for the adapter that is up, not loopback and has the
            // connected index, so only its own addresses and DNS servers are deleted.
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((adapter.OperationalStatus == OperationalStatus.Up)
                    && (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    && adapter.Supports(NetworkInterfaceComponent.IPv6)
                    && (adapter.GetIPProperties().GetIPv6Properties().Index == connected))
                {
                    var unicastCollection = adapter.GetIPProperties().UnicastAddresses;
                    var dnsAddresses = adapter.GetIPProperties().DnsAddresses;
                    // Only the last error text of each helper is traced. Earlier ones were already
                    // logged as warnings by SetV6Action.
                    result = IpV6Operation1And2(operation, v6Info, connected, info, unicastCollection, dnsAddresses);
                    if (!string.IsNullOrEmpty(result))
                    {
                        LantavoTracer.TraceError(result);
                    }

                    result = IpV6Operation3And4(operation, v6Info, connected, info, dnsAddresses);
                    if (!string.IsNullOrEmpty(result))
                    {
                        LantavoTracer.TraceError(result);
                    }
                }
            }
        }

        /// <summary>
        /// Performs ipv6 settings operation 3 (DHCP disabled, Use fixed DNS server only) and 4 (DHCP disabled, Use fixed DNS server only).
        /// </summary>
        /// <param name="operation">The SetIPv6 operation sent from screenshot.</param>
        /// <param name="v6Info">IPV6 string.</param>
        /// <param name="connected">Id of adapter.</param>
        /// <param name="info">Predefined process start information.</param>
        /// <param name="dnsAddresses">Collection of IP dns addresses.</param>
        [ExcludeFromCodeCoverage]
        private static string IpV6Operation3And4(int operation, string[] v6Info, int connected, ProcessStartInfo info, IPAddressCollection dnsAddresses)
        {
            var result = string.Empty;

            // Operations 3 and 4 both clear the existing IPv6 DNS servers first. The deletion runs
            // once for each IPv6 DNS entry.
            if (operation == 3 || operation == 4)
            {
                foreach (var dnsAddress in dnsAddresses)
                {
                    if (dnsAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        result = SetV6Action($"int ipv6 delete dns \"{connected}\" all", info);
                    }
                }
            }

            // Operation 4 adds fixed servers as primary (index 1) and secondary (index 2). v6Info
            // must hold at least four elements here.
            if (operation == 4)
            {
                // Each value is checked before it goes into the command line. Invalid or empty
                // values are skipped without any message.
                if (IsValidAddressArgument(v6Info[2]))
                {
                    result = SetV6Action($"int ipv6 add dns \"{connected}\" {v6Info[2]} index=1", info);
                }

                if (IsValidAddressArgument(v6Info[3]))
                {
                    result = SetV6Action($"int ipv6 add dns \"{connected}\" {v6Info[3]} index=2", info);
                }
            }

            return result;
        }

        /// <summary>
        /// Performs ipv6 settings operation 1 (Enabled auto configure) and 2 (Disabled auto configure).
        /// </summary>
        /// <param name="operation">The IpV6 operation sent from sreenshot.</param>
        /// <param name="v6Info">IPV6 string.</param>
        /// <param name="connected">Id of adapter.</param>
        /// <param name="info">Predefined process start information.</param>
        /// <param name="unicastCollection">Collection of IP unicast addresses.</param>
        /// <param name="dnsAddresses">Collection of IP dns addresses.</param>
        [ExcludeFromCodeCoverage]
        private static string IpV6Operation1And2(int operation, string[] v6Info, int connected, ProcessStartInfo info, UnicastIPAddressInformationCollection unicastCollection, IPAddressCollection dnsAddresses)
        {
            var result = string.Empty;

            // Operations 1 and 2 first remove the default route, the IPv6 DNS servers and the
            // global addresses, so the new mode starts from a clean state.
            if (operation == 1 || operation == 2)
            {
                // IPv6Gateway is only known after IPV6Info has run. Otherwise no route is deleted.
                if (IPv6Gateway != null)
                {
                    result = SetV6Action($"int ipv6 delete route ::/0 \"{connected}\" {IPv6Gateway}", info);
                }

                foreach (var dnsAddress in dnsAddresses)
                {
                    if (dnsAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        result = SetV6Action($"int ipv6 delete dns \"{connected}\" all", info);
                    }
                }

                foreach (var unicast in unicastCollection)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
                        unicast.Address.IsIPv6LinkLocal == false)
                    {
                        result = SetV6Action($"int ipv6 delete address \"{connected}\" {unicast.Address}", info);
                    }
                }
            }

            // Operation 1 turns router discovery back on, so the address, route and DNS come from
            // the network again.
            if (operation == 1)
            {
                result = SetV6Action($"int ipv6 set interface {connected} routerdiscovery=enabled", info);
            }

            // Operation 2 needs v6Info with at least four elements: address, gateway, primary DNS,
            // secondary DNS.
            if (operation == 2)
            {
                result = SetV6Action($"int ipv6 set interface {connected} routerdiscovery=disabled", info);
                if (IsValidAddressArgument(v6Info[0]))
                {
                    // The address may carry a prefix length such as "/64", which
                    // IsValidAddressArgument allows.
                    result = SetV6Action($"int ipv6 set address \"{connected}\" {v6Info[0]}", info);
                }

                if (IsValidAddressArgument(v6Info[1]))
                {
                    result = SetV6Action($"int ipv6 add route ::/0 \"{connected}\" {v6Info[1]}", info);
                }

                if (IsValidAddressArgument(v6Info[2]))
                {
                    result = SetV6Action($"int ipv6 add dns \"{connected}\" {v6Info[2]}", info);
                }

                if (IsValidAddressArgument(v6Info[3]))
                {
                    result = SetV6Action($"int ipv6 add dns \"{connected}\" {v6Info[3]}", info);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks that a value only holds characters of an IP address (with optional prefix length or zone index),
        /// so it cannot add further arguments to the process command line.
        /// </summary>
        /// <param name="value">The value to check.</param>
        private static bool IsValidAddressArgument(string value)
        {
            // Allows only hex digits and ':', '.', '/' and '%'. Spaces and quotes fail, so a value
            // cannot add further netsh arguments. Null or empty values return false.
            return !string.IsNullOrEmpty(value)
                && value.All(c => Uri.IsHexDigit(c) || c == ':' || c == '.' || c == '/' || c == '%');
        }

        /// <summary>
        /// Creates and starts the process to set IpV6 settings.
        /// </summary>
        /// <param name="arguments">The arguments for the process (i.e. network settings).</param>
        /// <param name="info">The process start information.</param>
        [ExcludeFromCodeCoverage]
        private static string SetV6Action(string arguments, ProcessStartInfo info)
        {
            // The shared ProcessStartInfo is changed on each call, so calls must not run in
            // parallel.
            info.Arguments = arguments;
            var temp = Process.Start(info);
            // Standard output is redirected but never read, so a large output could fill the pipe
            // before the process exits.
            temp.WaitForExit();

            // stderr is read only after exit. Empty text means netsh wrote no error.
            var readError = temp.StandardError.ReadToEnd();
            if (!string.IsNullOrWhiteSpace(readError))
            {
                LantavoTracer.TraceWarning(readError);
            }

            // An empty string tells the caller there was no error.
            return readError;
        }

        /// <summary>
        /// Creates the information of ipv6 process.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static ProcessStartInfo CreateProcessStartInfo()
        {
            // Shell execution must stay off, or the output redirection fails.
            return new ProcessStartInfo("netsh.exe")
            {
                UseShellExecute = false,
                LoadUserProfile = true,
                ErrorDialog = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                RedirectStandardError = true,
                StandardErrorEncoding = System.Text.Encoding.UTF8
            };
        }

        /// <summary>
        /// Checks in the registry whether the DNS servers are obtained automatically.
        /// </summary>
        /// <remarks>
        /// See https://unit42.paloaltonetworks.com/ipv6-complete-cheat-sheet-download/, subsection "Enable DNS Servers over DHCPv6".
        /// </remarks>
        [ExcludeFromCodeCoverage]
        private static bool GetIpV6DnsObtainedAutomatically(string interfaceId)
        {
            // GetValue returns null when the interface key or the NameServer value is missing.
            var result = (string)Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\TCPIP6\Parameters\Interfaces\" + interfaceId + @"\",
                "NameServer",
                null);

            // A missing or blank NameServer value means no fixed DNS server is configured, so DNS
            // counts as obtained automatically.
            return string.IsNullOrWhiteSpace(result);
        }
    }
}
