/*
 * Gives typed access to the Digital Fence settings stored in an IConfigurationSource. Flags are
 * stored as numbers, 1 or 0. Algorithm lists are stored as decimal strings, subnets as
 * "address/mask", and wireless networks as one tab-separated line each. Every setter writes
 * through the source first and then calls Announce, so ConfigurationChanged handlers always read
 * the new value. There is no locking: an add or remove of a home network is a read, modify and
 * write of the whole list, and concurrent callers can overwrite each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intel.DigitalFence
{
    /// <summary>
    /// Reads and writes the Digital Fence settings in a configuration source. A value never written
    /// reads as false, 0 or an empty list. The bool beside a value in the Set calls says whether
    /// the change is announced by ConfigurationChanged; calls without it always announce.
    /// </summary>
    public class ConfigurationProvider
    {
        /// <summary>
        /// Value names inside the configuration source. Renaming one makes any value stored under
        /// the old name unreachable, and it then reads as 0 or an empty list.
        /// </summary>
        private const string PERIODIC_WAKE = "PeriodicWakeEnabled";
        private const string SLEEP_DURATION = "SleepDurationSeconds";
        private const string ONLY_SECURE_NETWORKS = "OnlySecureNetworksAllowed";
        private const string WIRED_NETWORK = "WiredNetworkAllowed";
        private const string DOMAIN_CONTROLLER = "DomainControllerEnabled";
        private const string HOME_ZONE = "HomeZoneDetectionEnabled";
        private const string WORK_ZONE = "WorkZoneDetectionEnabled";
        private const string CHECK_DNS_SERVERS = "CheckDNSServers";
        private const string CHECK_DOMAIN_SUFFIX = "CheckDomainSuffix";
        private const string CHECK_IP_SUBNETS = "CheckIPSubnets";
        private const string AUTHENTICATION_ALGORITHMS = "AllowedAuthenticationAlgorithms";
        private const string CIPHER_ALGORITHMS = "AllowedCipherAlgorithms";
        private const string CUSTOM_ACTION_LIBRARIES = "CustomActionLibrariesPath";
        private const string WORK_NETWORKS = "WorkWirelessNetworks";
        private const string HOME_NETWORKS = "HomeWirelessNetworks";
        private const string SSID_BLACKLIST = "SSIDBlacklist";
        private const string DOMAIN_SUFFIXES = "DomainSuffixList";
        private const string DNS_SERVERS = "DNSServersList";
        private const string IP_SUBNETS = "IPSubnetsList";

        /// <summary>
        /// Every read and write goes straight to this source; nothing is cached here.
        /// </summary>
        private readonly IConfigurationSource source;

        /// <summary>
        /// Raised once for every announced change.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        public ConfigurationProvider(IConfigurationSource source)
        {
            this.source = source;
        }

        public bool IsPeriodicWakeEnabled() { return GetFlag(PERIODIC_WAKE); }
        public void SetPeriodicWakeEnabled(bool value, bool notify) { SetFlag(PERIODIC_WAKE, value, notify); }

        /// <summary>
        /// Returned raw, with no conversion, unlike the flags that share the same number storage.
        /// </summary>
        public int GetSleepDurationSeconds() { return source.GetNumber(SLEEP_DURATION); }
        public void SetSleepDurationSeconds(int value, bool notify) { SetNumber(SLEEP_DURATION, value, notify); }

        public bool OnlySecureNetworksAllowed() { return GetFlag(ONLY_SECURE_NETWORKS); }
        public void SetOnlySecureNetworksAllowed(bool value, bool notify) { SetFlag(ONLY_SECURE_NETWORKS, value, notify); }

        public bool IsWiredNetworkAllowed() { return GetFlag(WIRED_NETWORK); }
        public void SetWiredNetworkAllowed(bool value, bool notify) { SetFlag(WIRED_NETWORK, value, notify); }

        public bool IsDomainControllerEnabled() { return GetFlag(DOMAIN_CONTROLLER); }
        public void SetDomainControllerEnabled(bool value, bool notify) { SetFlag(DOMAIN_CONTROLLER, value, notify); }

        public bool IsHomeZoneDetectionEnabled() { return GetFlag(HOME_ZONE); }
        public void SetHomeZoneDetectionEnabled(bool value, bool notify) { SetFlag(HOME_ZONE, value, notify); }

        public bool IsWorkZoneDetectionEnabled() { return GetFlag(WORK_ZONE); }
        public void SetWorkZoneDetectionEnabled(bool value, bool notify) { SetFlag(WORK_ZONE, value, notify); }

        public bool CheckDNSServers() { return GetFlag(CHECK_DNS_SERVERS); }
        public void SetIsCheckDNSServersEnabled(bool value, bool notify) { SetFlag(CHECK_DNS_SERVERS, value, notify); }

        public bool CheckDomainSuffix() { return GetFlag(CHECK_DOMAIN_SUFFIX); }
        public void SetIsCheckDomainSuffixEnabled(bool value, bool notify) { SetFlag(CHECK_DOMAIN_SUFFIX, value, notify); }

        public bool CheckIPSubnets() { return GetFlag(CHECK_IP_SUBNETS); }
        public void SetIsCheckIPSubnetsEnabled(bool value, bool notify) { SetFlag(CHECK_IP_SUBNETS, value, notify); }

        /// <summary>
        /// Each stored entry must be a decimal integer. Otherwise int.Parse throws FormatException
        /// and the whole read fails.
        /// </summary>
        public List<int> GetAllowedAuthenticationAlgorithms() { return source.GetList(AUTHENTICATION_ALGORITHMS).Select(int.Parse).ToList(); }
        public void SetAllowedAuthenticationAlgorithms(List<int> values) { SetList(AUTHENTICATION_ALGORITHMS, values.Select(v => v.ToString()), true); }

        public List<int> GetAllowedCipherAlgorithms() { return source.GetList(CIPHER_ALGORITHMS).Select(int.Parse).ToList(); }
        public void SetAllowedCipherAlgorithms(List<int> values) { SetList(CIPHER_ALGORITHMS, values.Select(v => v.ToString()), true); }

        /// <summary>
        /// There is no matching getter here; the list is only written, and the write always
        /// announces.
        /// </summary>
        public void SetCustomActionLibrariesPath(List<string> paths) { SetList(CUSTOM_ACTION_LIBRARIES, paths, true); }

        public List<string> GetSSIDBlacklist() { return source.GetList(SSID_BLACKLIST); }
        public void SetSSIDBlacklist(List<string> ssids) { SetList(SSID_BLACKLIST, ssids, true); }

        public List<string> GetDomainSuffixList() { return source.GetList(DOMAIN_SUFFIXES); }
        public void SetDomainSuffixList(List<string> suffixes) { SetList(DOMAIN_SUFFIXES, suffixes, true); }

        public List<string> GetDNSServersList() { return source.GetList(DNS_SERVERS); }
        public void SetDNSServersList(List<string> servers) { SetList(DNS_SERVERS, servers, true); }

        /// <summary>
        /// Each entry goes through Subnet.Parse, so one malformed entry makes the whole read throw.
        /// </summary>
        public List<Subnet> GetIPSubnetsList() { return source.GetList(IP_SUBNETS).Select(Subnet.Parse).ToList(); }
        /// <summary>
        /// Gives the text form of each subnet for callers that need strings, such as the UI.
        /// </summary>
        public List<SubnetString> GetIPSubnetsAsStringList() { return GetIPSubnetsList().Select(s => new SubnetString(s)).ToList(); }
        /// <summary>
        /// Unlike the other setters, the notify flag comes first here, and the subnets are written
        /// back in their "address/mask" form.
        /// </summary>
        public void SetIPSubnetsList(bool notify, List<Subnet> subnets) { SetList(IP_SUBNETS, subnets.Select(s => s.ToString()), notify); }

        public List<WirelessData> GetWorkWirelessNetworks() { return GetNetworks(WORK_NETWORKS); }
        public void SetWorkWirelessNetworks(List<WirelessData> networks) { SetNetworks(WORK_NETWORKS, networks); }

        public List<WirelessData> GetHomeWirelessNetworks() { return GetNetworks(HOME_NETWORKS); }
        /// <summary>
        /// A null list is stored as an empty list, which clears the home networks and still
        /// announces the change.
        /// </summary>
        public void SetHomeWirelessNetworks(List<WirelessData> networks) { SetNetworks(HOME_NETWORKS, networks ?? new List<WirelessData>()); }

        /// <summary>
        /// Adds a home network; one already listed with the same SSID is replaced.
        /// </summary>
        public void AddHomeWirelessNetwork(WirelessData network)
        {
            List<WirelessData> networks = GetHomeWirelessNetworks();
            // Matching is by SSID only, so the stored list keeps at most one entry per SSID. For
            // example, adding "Lab" with new algorithms drops the old "Lab" entry and keeps the
            // new one.
            networks.RemoveAll(n => n.SSID == network.SSID);
            // The new or replacing entry goes to the end of the list, so order reflects the last
            // add.
            networks.Add(network);
            SetNetworks(HOME_NETWORKS, networks);
        }

        /// <summary>
        /// Removes the home network with the same SSID.
        /// </summary>
        public void RemoveHomeWirelessNetwork(WirelessData network)
        {
            List<WirelessData> networks = GetHomeWirelessNetworks();
            // Matching is by SSID only, ignoring security. When nothing matches, the unchanged
            // list is still written and the change is still announced.
            networks.RemoveAll(n => n.SSID == network.SSID);
            SetNetworks(HOME_NETWORKS, networks);
        }

        private bool GetFlag(string name)
        {
            // Any nonzero stored value reads as true; for example, 2 reads as true, and a missing
            // value reads as 0 and so as false.
            return source.GetNumber(name) != 0;
        }

        private void SetFlag(string name, bool value, bool notify)
        {
            SetNumber(name, value ? 1 : 0, notify);
        }

        private void SetNumber(string name, int value, bool notify)
        {
            // The write comes before the announcement, so handlers see the new value. If the
            // source throws, nothing is announced.
            source.SetNumber(name, value);
            Announce(notify);
        }

        private void SetList(string name, IEnumerable<string> values, bool notify)
        {
            source.SetList(name, values);
            Announce(notify);
        }

        // One line a network: SSID, name, security on/off, authentication and cipher numbers, tab-separated.
        private List<WirelessData> GetNetworks(string name)
        {
            // Each stored line is split on tabs and must have at least five fields; a shorter line
            // throws and fails the whole read.
            return source.GetList(name).Select(line =>
            {
                string[] fields = line.Split('\t');
                // Only the exact text "1" turns security on. The two algorithm numbers are cast to
                // the enums without checking that they are defined values.
                return new WirelessData(fields[0], fields[1], fields[2] == "1",
                    (Dot11AuthenticationAlgorithm)int.Parse(fields[3]), (Dot11CipherAlgorithm)int.Parse(fields[4]));
            }).ToList();
        }

        private void SetNetworks(string name, List<WirelessData> networks)
        {
            // Builds the format that GetNetworks reads. For example, SSID "Lab", name
            // "LabProfile", security on, RSNA_PSK and CCMP become "Lab\tLabProfile\t1\t7\t4".
            // Network list writes always announce.
            SetList(name, networks.Select(n => string.Join("\t", n.SSID, n.Name, n.SecurityEnabled ? "1" : "0",
                (int)n.AuthenticationAlgorithm, (int)n.CipherAlgorithm)), true);
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread, after the write has finished.
        /// </summary>
        private void Announce(bool notify)
        {
            EventHandler handler = ConfigurationChanged;
            if (notify && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
