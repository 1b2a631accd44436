/*
 * Tests for the service's user-facing operations through DefaultUIService, over the
 * registry-backed store and a Network that reads the connected Wi-Fi from a state file. The
 * constructor sets the state file's path in an environment variable and starts disconnected. It
 * empties the test key and writes a fixed set of defaults, so every test starts from the same
 * store. Connect rewrites that file to switch networks mid-test. The service, the zone engine and
 * the network share one provider, so settings changed through it are seen by the next call. The
 * validators, the connection watcher and Shell are also tested on their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Intel.DigitalFence;
using Intel.DigitalFenceService;
using Xunit;

namespace DigitalFence.Tests
{
    /// <summary>
    /// The service's jobs through DefaultUIService, built as the service's start builds it, on the
    /// registry store and the Native Wifi stand-in (whose state file the tests write).
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Path of the file the Network reads for the current connection, passed to it through
        /// DF_WLAN_STATE.
        /// </summary>
        private static readonly string WlanState = Path.Combine(Path.GetTempPath(), "DigitalFence.Tests.wlan");
        private static readonly WirelessData Office = new WirelessData("Office", "Office", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP);
        private static readonly WirelessData Home = new WirelessData("Home", "Home", true, Dot11AuthenticationAlgorithm.Wpa_PSK, Dot11CipherAlgorithm.TKIP);
        private static readonly WirelessData OpenHome = new WirelessData("Cafe", "Cafe", false, Dot11AuthenticationAlgorithm.Open, Dot11CipherAlgorithm.None);

        private readonly ConfigurationProvider provider;
        private readonly DefaultUIService service;

        public ServiceTests()
        {
            // The variable is set before any Network is created, and the file is cleared, so no
            // earlier connection leaks into this test.
            Environment.SetEnvironmentVariable("DF_WLAN_STATE", WlanState);
            Connect(null);
            IConfigurationSource source = new RegistryConfigurationSource("Intel", "Digital Fence Tests");
            source.ClearAll();
            provider = new ConfigurationProvider(source);
            // The installer's defaults.
            provider.SetOnlySecureNetworksAllowed(true, false);
            provider.SetHomeZoneDetectionEnabled(true, false);
            provider.SetWorkZoneDetectionEnabled(true, false);
            provider.SetAllowedAuthenticationAlgorithms(new List<int> { (int)Dot11AuthenticationAlgorithm.Wpa, (int)Dot11AuthenticationAlgorithm.Wpa_PSK });
            provider.SetAllowedCipherAlgorithms(new List<int> { (int)Dot11CipherAlgorithm.TKIP, (int)Dot11CipherAlgorithm.CCMP });
            provider.SetSSIDBlacklist(new List<string> { "linksys" });
            provider.SetWorkWirelessNetworks(new List<WirelessData> { Office });

            INetwork network = new Network();
            // The service and its ZoneEngine share one provider and network, as the service's
            // start builds them.
            service = new DefaultUIService(provider, network, new ZoneEngine(provider, network));
        }

        private static void Connect(WirelessData network)
        {
            // One line, "SSID,authentication,cipher,security", with the enums as ints and security
            // as 1 or 0. An empty file means no wireless connection.
            File.WriteAllText(WlanState, network == null ? string.Empty : string.Format("{0},{1},{2},{3}",
                network.SSID, (int)network.AuthenticationAlgorithm, (int)network.CipherAlgorithm, network.SecurityEnabled ? 1 : 0));
        }

        [Fact]
        public void HomeNetworks_AddRemoveAndSetWithTheirRefusals()
        {
            Assert.Equal(DigitalFenceErrorCode.ERROR_SUCCESS, service.AddHomeWirelessNetwork(Home));
            // A blacklisted SSID, an insecure network while only secure ones are allowed, and an
            // empty SSID each get their own error code.
            Assert.Equal(DigitalFenceErrorCode.ERROR_IN_BLACKLIST, service.AddHomeWirelessNetwork(new WirelessData("linksys", "linksys", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP)));
            Assert.Equal(DigitalFenceErrorCode.ERROR_INVALID_SECURITY, service.AddHomeWirelessNetwork(OpenHome));
            Assert.Equal(DigitalFenceErrorCode.ERROR_INVALID_PARAMETER, service.AddHomeWirelessNetwork(new WirelessData(string.Empty, "x")));
            Assert.Equal("Home", Assert.Single(service.GetHomeWirelessNetwork()).SSID);

            // One insecure entry refuses the whole list, and the stored list stays unchanged.
            Assert.False(service.SetHomeWirelessNetwork(new List<WirelessData> { Home, OpenHome }));
            // An accepted list replaces the stored one and keeps the given order.
            Assert.True(service.SetHomeWirelessNetwork(new List<WirelessData> { Home, Office }));
            Assert.Equal(new[] { "Home", "Office" }, service.GetHomeWirelessNetwork().Select(n => n.SSID));

            Assert.Equal(DigitalFenceErrorCode.ERROR_INVALID_PARAMETER, service.RemoveHomeWirelessNetwork(new WirelessData(string.Empty, "x")));
            Assert.Equal(DigitalFenceErrorCode.ERROR_SUCCESS, service.RemoveHomeWirelessNetwork(Office));
            Assert.Equal("Home", Assert.Single(service.GetHomeWirelessNetwork()).SSID);

            // Without the only-secure rule an open network is taken.
            provider.SetOnlySecureNetworksAllowed(false, false);
            Assert.Equal(DigitalFenceErrorCode.ERROR_SUCCESS, service.AddHomeWirelessNetwork(OpenHome));
        }

        [Fact]
        public void ConnectedNetwork_ComesFromTheAdapterAndIsComparedWithWorkNetworks()
        {
            // With no connection the service returns a WirelessData with an empty SSID rather than
            // null.
            Assert.Equal(string.Empty, service.GetConnectedWirelessNetwork().SSID);
            Assert.False(service.IsCurrentNetworkAWorkNetwork());

            Connect(Office);
            WirelessData connected = service.GetConnectedWirelessNetwork();
            Assert.Equal("Office", connected.SSID);
            Assert.True(connected.SecurityEnabled);
            Assert.Equal(Dot11CipherAlgorithm.CCMP, connected.CipherAlgorithm);
            Assert.Equal("Office", Assert.Single(service.GetWorkWirelessNetwork()).SSID);
            // The connected network counts as a work network only when SSID, authentication and
            // cipher all match a stored work network.
            Assert.True(service.IsCurrentNetworkAWorkNetwork());

            // An open network that copies the work SSID is not the work network.
            Connect(new WirelessData("Office", "Office", false, Dot11AuthenticationAlgorithm.Open, Dot11CipherAlgorithm.None));
            Assert.False(service.IsCurrentNetworkAWorkNetwork());
        }

        [Fact]
        public void BlacklistAndHomeZoneFlags_ComeFromTheStore()
        {
            Assert.True(service.IsSSIDInBlackList("linksys"));
            Assert.False(service.IsSSIDInBlackList("Home"));
            Assert.True(service.IsHomeZoneDetectionEnabled());
            provider.SetHomeZoneDetectionEnabled(false, false);
            Assert.False(service.IsHomeZoneDetectionEnabled());
        }

        [Fact]
        public void GetConfigurationData_IsFilledFromTheStore()
        {
            provider.SetSleepDurationSeconds(900, false);
            provider.SetIPSubnetsList(false, new List<Subnet> { new Subnet(IPAddress.Parse("10.0.0.0"), IPAddress.Parse("255.0.0.0")) });

            ConfigurationData data = service.GetConfigurationData();

            Assert.Equal(900, data.SleepDurationSeconds);
            Assert.True(data.WorkZoneDetectionEnabled);
            Assert.False(data.CheckIPSubnets);
            // The stored ints come back converted to the enum types, in the order they were
            // stored.
            Assert.Equal(new List<Dot11AuthenticationAlgorithm> { Dot11AuthenticationAlgorithm.Wpa, Dot11AuthenticationAlgorithm.Wpa_PSK }, data.SecurityTypes);
            Assert.Equal(new List<Dot11CipherAlgorithm> { Dot11CipherAlgorithm.TKIP, Dot11CipherAlgorithm.CCMP }, data.EncryptionTypes);
            Assert.Equal("linksys", Assert.Single(data.NetworkNamesBlackList));
            Assert.Equal("Office", Assert.Single(data.WorkNetworks).SSID);
            Assert.Equal("10.0.0.0/255.0.0.0", Assert.Single(data.IPSubnets).ToString());
        }

        [Fact]
        public void GetEventsHistory_ReturnsWhatTheLoggerWrote()
        {
            string message = "test entry " + Guid.NewGuid();
            Logger.WriteInformationToEventViewer(message);
            // A message written with an explicit event ID, here ConfigurationChangedSuccessfully,
            // is left out of the history. The one written with the default ID is included.
            Logger.WriteInformationToEventViewer("not history " + message, (int)EventLogEvents.ConfigurationChangedSuccessfully);

            var history = service.GetEventsHistory();

            // The GUID makes the message unique, so entries left in the log by earlier runs cannot
            // match.
            Assert.Contains(history, entry => entry.Message.Contains(message) && !entry.Message.Contains("not history"));
            Assert.DoesNotContain(history, entry => entry.Message.Contains("not history " + message));
        }

        [Fact]
        public void IsInSafeZone_OnWorkAndHomeNetworks()
        {
            provider.SetWiredNetworkAllowed(false, false);
            // With wired access off and no Wi-Fi, nothing qualifies as a safe zone.
            Assert.False(service.IsInSafeZone());

            Connect(Office);
            Assert.True(service.IsInSafeZone());
            provider.SetWorkZoneDetectionEnabled(false, false);
            // The work network counts only while work zone detection is on.
            Assert.False(service.IsInSafeZone());

            Connect(Home);
            Assert.False(service.IsInSafeZone());
            provider.AddHomeWirelessNetwork(Home);
            Assert.True(service.IsInSafeZone());
            provider.SetSSIDBlacklist(new List<string> { "Home" });
            // A network in the home list stops counting as soon as its SSID is blacklisted, so the
            // blacklist wins over the home list.
            Assert.False(service.IsInSafeZone());
        }

        [Fact]
        public void IsInSafeZone_OnWiredNetworkWhenEveryCheckPasses()
        {
            // The test needs an active Ethernet adapter with an IPv4 address, since First throws
            // if none is found.
            IPAddress wiredAddress = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .First(a => a.AddressFamily == AddressFamily.InterNetwork);
            provider.SetWiredNetworkAllowed(true, false);
            provider.SetIsCheckIPSubnetsEnabled(true, false);
            provider.SetIPSubnetsList(false, new List<Subnet> { new Subnet(wiredAddress, IPAddress.Parse("255.255.255.255")) });

            Assert.True(service.IsInSafeZone());
            // A failed Wi-Fi read (the WLAN service not running) counts as no wireless network.
            INetwork noWlan = new WlanServiceNotActive();
            var wiredOnly = new DefaultUIService(provider, noWlan, new ZoneEngine(provider, noWlan));
            Assert.True(wiredOnly.IsInSafeZone());

            // Once the subnet list holds only a network the host is not on, both services refuse
            // the wired zone.
            provider.SetIPSubnetsList(false, new List<Subnet> { new Subnet(IPAddress.Parse("198.51.100.0"), IPAddress.Parse("255.255.255.0")) });
            Assert.False(service.IsInSafeZone());
            Assert.False(wiredOnly.IsInSafeZone());
        }

        /// <summary>
        /// An INetwork whose Wi-Fi read always throws, used to show that such a failure is treated
        /// as having no wireless network.
        /// </summary>
        private class WlanServiceNotActive : INetwork
        {
            public WirelessData GetCurrentWirelessNetwork()
            {
                throw new Win32Exception(1062);
            }
        }

        [Fact]
        public void ConnectionWatcher_ReportsOnlyChanges()
        {
            var reported = new List<WirelessData>();
            // The watcher polls the getter it is given on each Check and passes changes to the
            // callback.
            var watcher = new ConnectionWatcher(service.GetConnectedWirelessNetwork, reported.Add);

            watcher.Check();
            // The first check, while disconnected, reports nothing.
            Assert.Empty(reported);

            Connect(Office);
            watcher.Check();
            watcher.Check();
            // Two checks on the same network report it once.
            Assert.Equal("Office", Assert.Single(reported).SSID);

            Connect(null);
            watcher.Check();
            // Dropping the connection is reported too, as a network with an empty SSID.
            Assert.Equal(string.Empty, reported.Last().SSID);
        }

        [Fact]
        public void Validators_PassAndFail()
        {
            var addresses = new[] { IPAddress.Parse("fd00::2"), IPAddress.Parse("10.1.2.3") };
            var subnets = new List<Subnet> { new Subnet(IPAddress.Parse("10.1.0.0"), IPAddress.Parse("255.255.0.0")) };

            Assert.True(new BooleanValidator(true).ProcessValidation());
            Assert.False(new BooleanValidator(false).ProcessValidation());
            // The domain suffix comparison ignores case.
            Assert.True(new DomainSuffixValidator("corp.example", new List<string> { "Corp.Example" }).ProcessValidation());
            Assert.False(new DomainSuffixValidator("home.example", new List<string> { "corp.example" }).ProcessValidation());
            // The DNS check passes when any local address is in the server list. The IPv6 address
            // in the same array does not get in the way.
            Assert.True(new DNSServersValidator(addresses, new List<string> { "10.1.2.3" }).ProcessValidation());
            Assert.False(new DNSServersValidator(addresses, new List<string> { "10.9.9.9" }).ProcessValidation());
            Assert.True(new IPSubnetsValidator(addresses, subnets).ProcessValidation());
            Assert.False(new IPSubnetsValidator(new[] { IPAddress.Parse("10.2.0.1") }, subnets).ProcessValidation());
            // A check that throws fails: a malformed server, and no domain to find a controller in.
            Assert.False(new DNSServersValidator(addresses, new List<string> { "not an address" }).ProcessValidation());
            Assert.False(new DomainControllerValidator().ProcessValidation());
        }

        [Fact]
        public void Shell_ThrowsWhenTheProgramFailsOrCannotStart()
        {
            // A program that exits with success returns normally. A failing exit code or a program
            // that cannot be started throws.
            new Shell().Execute("true", string.Empty);
            Assert.ThrowsAny<Exception>(() => new Shell().Execute("false", string.Empty));
            Assert.ThrowsAny<Exception>(() => new Shell().Execute("/nonexistent/program", string.Empty, Path.GetTempPath()));
        }
    }
}
