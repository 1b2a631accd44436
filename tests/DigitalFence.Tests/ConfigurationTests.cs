/*
 * Tests for ConfigurationProvider over a registry-backed store, and for the value types
 * WirelessData, WirelessDataComparer and Subnet. NewProvider empties the test key first, so each
 * test starts from defaults no matter what earlier runs left behind. The provider tests write
 * through setters and read back through getters, which checks the round trip through the store.
 * They also check the boolean flag on setters that decides whether ConfigurationChanged is raised.
 * The remaining tests check security rules, equality and subnet membership on their own, with no
 * store involved.
 */
using System.Collections.Generic;
using System.Net;
using Intel.DigitalFence;
using Xunit;

namespace DigitalFence.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// The source is returned through out so that tests can call ClearAll later, under the
        /// provider's feet.
        /// </summary>
        private static ConfigurationProvider NewProvider(out IConfigurationSource source)
        {
            source = new RegistryConfigurationSource("Intel", "Digital Fence Tests");
            source.ClearAll();
            return new ConfigurationProvider(source);
        }

        [Fact]
        public void Provider_ReadsBackEveryKindOfValueAndClearAllLeavesDefaults()
        {
            IConfigurationSource source;
            var provider = NewProvider(out source);

            // The second argument is the notify flag. Passing false stores the value without
            // raising ConfigurationChanged.
            provider.SetPeriodicWakeEnabled(true, false);
            provider.SetSleepDurationSeconds(900, false);
            provider.SetAllowedCipherAlgorithms(new List<int> { (int)Dot11CipherAlgorithm.TKIP, (int)Dot11CipherAlgorithm.CCMP });
            provider.SetSSIDBlacklist(new List<string> { "linksys", "default" });
            provider.SetIPSubnetsList(false, new List<Subnet> { new Subnet(IPAddress.Parse("10.218.76.0"), IPAddress.Parse("255.255.252.0")) });
            provider.SetWorkWirelessNetworks(new List<WirelessData> { new WirelessData("Office", "Office profile", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP) });

            Assert.True(provider.IsPeriodicWakeEnabled());
            // Wired access was never set, so this reads the default left after ClearAll, which is
            // false.
            Assert.False(provider.IsWiredNetworkAllowed());
            Assert.Equal(900, provider.GetSleepDurationSeconds());
            // The enum values come back as ints in the order they were stored: TKIP as 2 and CCMP
            // as 4.
            Assert.Equal(new List<int> { 2, 4 }, provider.GetAllowedCipherAlgorithms());
            Assert.Equal(new List<string> { "linksys", "default" }, provider.GetSSIDBlacklist());
            // A subnet is rendered as "address/mask", with the mask in dotted form rather than as
            // a prefix length.
            Assert.Equal("10.218.76.0/255.255.252.0", provider.GetIPSubnetsAsStringList()[0].ToString());
            WirelessData office = Assert.Single(provider.GetWorkWirelessNetworks());
            Assert.Equal("Office profile", office.Name);
            Assert.True(office.SecurityEnabled);
            Assert.Equal(Dot11AuthenticationAlgorithm.Wpa, office.AuthenticationAlgorithm);
            Assert.Equal(Dot11CipherAlgorithm.CCMP, office.CipherAlgorithm);

            // Clearing the store under a live provider is seen at once, so the getters read the
            // store on each call rather than a cached copy.
            source.ClearAll();
            Assert.False(provider.IsPeriodicWakeEnabled());
            Assert.Equal(0, provider.GetSleepDurationSeconds());
            Assert.Empty(provider.GetAllowedCipherAlgorithms());
            Assert.Empty(provider.GetWorkWirelessNetworks());
        }

        [Fact]
        public void Provider_AddsReplacesBySsidAndRemovesHomeNetworks()
        {
            IConfigurationSource source;
            var provider = NewProvider(out source);

            provider.AddHomeWirelessNetwork(new WirelessData("Home", "first", false, Dot11AuthenticationAlgorithm.Open, Dot11CipherAlgorithm.None));
            provider.AddHomeWirelessNetwork(new WirelessData("Cottage", "cottage", true, Dot11AuthenticationAlgorithm.Wpa_PSK, Dot11CipherAlgorithm.TKIP));
            // A second "Home" replaces the first one, found by SSID, instead of adding a
            // duplicate. The count stays 2 and the name becomes "second".
            provider.AddHomeWirelessNetwork(new WirelessData("Home", "second", true, Dot11AuthenticationAlgorithm.RSNA_PSK, Dot11CipherAlgorithm.CCMP));

            Assert.Equal(2, provider.GetHomeWirelessNetworks().Count);
            Assert.Equal("second", provider.GetHomeWirelessNetworks().Find(n => n.SSID == "Home").Name);

            // Removal matches by SSID alone: an empty name and the default security still remove
            // the stored "Home".
            provider.RemoveHomeWirelessNetwork(new WirelessData("Home", string.Empty));
            Assert.Equal("Cottage", Assert.Single(provider.GetHomeWirelessNetworks()).SSID);
        }

        [Fact]
        public void Provider_AnnouncesChangesAsTheFlagSays()
        {
            IConfigurationSource source;
            var provider = NewProvider(out source);
            int changes = 0;
            provider.ConfigurationChanged += (sender, e) => changes++;

            // With the flag false, neither the boolean setter nor the subnet setter, whose flag
            // comes first, raises the event.
            provider.SetHomeZoneDetectionEnabled(true, false);
            provider.SetIPSubnetsList(false, new List<Subnet>());
            Assert.Equal(0, changes);

            provider.SetHomeZoneDetectionEnabled(false, true);
            provider.SetIPSubnetsList(true, new List<Subnet>());
            provider.SetDNSServersList(new List<string> { "10.0.0.1" });
            provider.AddHomeWirelessNetwork(new WirelessData("Home", "Home"));
            // Four changes: two setters with the flag true, plus SetDNSServersList and
            // AddHomeWirelessNetwork. Those last two take no flag and raise the event each time.
            Assert.Equal(4, changes);
        }

        [Fact]
        public void WirelessData_IsSecureOnlyWithSecurityOnAndBothAlgorithmsAllowed()
        {
            var allowedAuthentication = new List<int> { (int)Dot11AuthenticationAlgorithm.Wpa, (int)Dot11AuthenticationAlgorithm.Wpa_PSK };
            var allowedCipher = new List<int> { (int)Dot11CipherAlgorithm.TKIP, (int)Dot11CipherAlgorithm.CCMP };

            // Secure needs all three: security on, the authentication algorithm in its allowed
            // list, and the cipher in its allowed list. Each line below breaks exactly one of
            // these.
            Assert.True(new WirelessData("a", "a", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP).IsSecure(allowedAuthentication, allowedCipher));
            Assert.False(new WirelessData("a", "a", false, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP).IsSecure(allowedAuthentication, allowedCipher));
            Assert.False(new WirelessData("a", "a", true, Dot11AuthenticationAlgorithm.SharedKey, Dot11CipherAlgorithm.CCMP).IsSecure(allowedAuthentication, allowedCipher));
            Assert.False(new WirelessData("a", "a", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.WEP).IsSecure(allowedAuthentication, allowedCipher));
        }

        [Fact]
        public void WirelessDataComparer_NeedsSsidAuthenticationAndCipherToMatch()
        {
            var comparer = new WirelessDataComparer();
            var office = new WirelessData("Office", "Office", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP);

            // The name is not compared. SSID, authentication and cipher must match, and each false
            // case differs in one of them.
            Assert.True(comparer.Equals(office, new WirelessData("Office", "other name", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP)));
            Assert.False(comparer.Equals(office, new WirelessData("Office", "Office", false, Dot11AuthenticationAlgorithm.Open, Dot11CipherAlgorithm.None)));
            Assert.False(comparer.Equals(office, new WirelessData("Office", "Office", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.TKIP)));
            Assert.False(comparer.Equals(office, new WirelessData("Office2", "Office", true, Dot11AuthenticationAlgorithm.Wpa, Dot11CipherAlgorithm.CCMP)));
        }

        [Fact]
        public void Subnet_ContainsAddressesOnlyInsideTheMask()
        {
            var subnet = new Subnet(IPAddress.Parse("10.218.76.0"), IPAddress.Parse("255.255.252.0"));

            Assert.True(subnet.Contains(IPAddress.Parse("10.218.76.1")));
            Assert.True(subnet.Contains(IPAddress.Parse("10.218.79.254")));
            // 80.1 lies just past the top of the block and 75.255 just below its start.
            Assert.False(subnet.Contains(IPAddress.Parse("10.218.80.1")));
            Assert.False(subnet.Contains(IPAddress.Parse("10.218.75.255")));
            // An IPv6 address is reported as outside an IPv4 subnet rather than raising an error.
            Assert.False(subnet.Contains(IPAddress.Parse("fd00::1")));
        }
    }
}
