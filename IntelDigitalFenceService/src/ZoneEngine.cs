/*
 * Decides from the configuration and the current network whether the machine counts as in its safe
 * zone. IsInSafeZone checks the work zone first: it matches the wireless network against the work
 * list, then checks the wired adapter through IsOnWorkWiredNetwork. It then falls back to the home
 * zone, where the network must be listed, not blacklisted and, when required, secure.
 * IsOnWorkWiredNetwork builds one validator for each wired check and needs all of them to pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Intel.DigitalFence;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// Decides whether the machine is in its safe zone: on a work network (wireless, or wired
    /// passing every wired check) or on a home network.
    /// </summary>
    public class ZoneEngine
    {
        private ConfigurationProvider configurationProvider;
        private INetwork network;

        public ZoneEngine(ConfigurationProvider provider, INetwork network)
        {
            this.configurationProvider = provider;
            this.network = network;
        }

        public bool IsInSafeZone()
        {
            WirelessData wirelessNetwork;
            try
            {
                wirelessNetwork = network.GetCurrentWirelessNetwork();
            }
            catch (Exception)
            {
                // A failed wireless read is treated like no connection: the empty network is
                // matched against the lists, and the exception does not reach the caller.
                wirelessNetwork = new WirelessData(string.Empty, string.Empty);
            }
            var comparer = new WirelessDataComparer();

            if (configurationProvider.IsWorkZoneDetectionEnabled())
            {
                if (configurationProvider.GetWorkWirelessNetworks().Contains(wirelessNetwork, comparer))
                {
                    return true;
                }
                // Reached only when the wireless network is not a work network, and the wired
                // checks run only when wired networks are allowed.
                if (configurationProvider.IsWiredNetworkAllowed() && IsOnWorkWiredNetwork())
                {
                    return true;
                }
            }

            if (configurationProvider.IsHomeZoneDetectionEnabled() &&
                configurationProvider.GetHomeWirelessNetworks().Contains(wirelessNetwork, comparer) &&
                !configurationProvider.GetSSIDBlacklist().Contains(wirelessNetwork.SSID))
            {
                // When only secure networks are allowed, the network must also pass IsSecure with
                // the allowed authentication and cipher algorithms; otherwise a listed,
                // non-blacklisted home network is enough.
                return !configurationProvider.OnlySecureNetworksAllowed() ||
                    wirelessNetwork.IsSecure(configurationProvider.GetAllowedAuthenticationAlgorithms(),
                                             configurationProvider.GetAllowedCipherAlgorithms());
            }
            return false;
        }

        private bool IsOnWorkWiredNetwork()
        {
            // Only the first Ethernet or Gigabit Ethernet adapter that is up gets checked, even
            // when several are up.
            NetworkInterface wired = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up &&
                (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                 adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet));
            if (wired == null)
            {
                return false;
            }

            IPInterfaceProperties properties = wired.GetIPProperties();
            // Each check that is turned off gets a BooleanValidator built with true in its place,
            // so the list always has four entries, one for each check, in this order.
            var validators = new List<Validator>
            {
                configurationProvider.IsDomainControllerEnabled()
                    ? new DomainControllerValidator() : (Validator)new BooleanValidator(true),
                configurationProvider.CheckDomainSuffix()
                    ? new DomainSuffixValidator(properties.DnsSuffix, configurationProvider.GetDomainSuffixList()) : (Validator)new BooleanValidator(true),
                configurationProvider.CheckDNSServers()
                    ? new DNSServersValidator(properties.DnsAddresses, configurationProvider.GetDNSServersList()) : (Validator)new BooleanValidator(true),
                configurationProvider.CheckIPSubnets()
                    ? new IPSubnetsValidator(properties.UnicastAddresses.Select(a => a.Address), configurationProvider.GetIPSubnetsList()) : (Validator)new BooleanValidator(true)
            };
            // All stops at the first validator that fails, in list order. A check that throws
            // counts as failing through ProcessValidation and does not throw here.
            return validators.All(validator => validator.ProcessValidation());
        }
    }
}
