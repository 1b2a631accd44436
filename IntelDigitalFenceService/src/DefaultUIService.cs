/*
 * Serves UI requests by validating them and forwarding them to the ConfigurationProvider, the
 * INetwork source of the current connection and the ZoneEngine, and pushes change notices back to
 * subscribed UI clients. Home network edits are checked against the SSID blacklist and the allowed
 * authentication and cipher algorithms only when the provider reports that only secure networks
 * are allowed. Most read methods turn failures into a neutral value such as false or an empty
 * network, while the event history and configuration reads raise a FaultException. Subscribers
 * live in one static list shared by every instance, and the static Notify methods work on a copy
 * of it.
 */
using Intel.DigitalFence;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// Instances come from UICommunicationInstanceProvider, which builds a new one whenever the
    /// dispatcher asks, so only the static subscriber list is shared between them.
    /// </summary>
    public class DefaultUIService : IUIService
    {
        private ConfigurationProvider configurationProvider;
        private INetwork network;
        private ZoneEngine zoneEngine;
        /// <summary>
        /// Static so the static Notify methods, which run without any instance, can reach channels
        /// registered through any instance.
        /// </summary>
        private static readonly List<IUICallback> subscribers = new List<IUICallback>();

        public DefaultUIService(ConfigurationProvider provider, INetwork network, ZoneEngine zoneEngine)
        {
            this.configurationProvider = provider;
            this.network = network;
            this.zoneEngine = zoneEngine;
        }

        /// <summary>
        /// Sorted by Name so the UI gets a stable order whatever order the provider stores them in.
        /// </summary>
        public List<WirelessData> GetWorkWirelessNetwork()
        {
            return configurationProvider.GetWorkWirelessNetworks().OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Gets collection of Home Networks.
        /// </summary>
        public List<WirelessData> GetHomeWirelessNetwork()
        {
            return configurationProvider.GetHomeWirelessNetworks().OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Replaces the whole home list, all or nothing. In secure-only mode, one null entry,
        /// blacklisted SSID or insecure network makes it return false before anything is stored. A
        /// null list skips the checks and is passed on as is. A ConfigurationSourceException from
        /// the provider also gives false.
        /// </summary>
        public bool SetHomeWirelessNetwork(List<WirelessData> wirelessList)
        {
            try
            {
                if (wirelessList != null && configurationProvider.OnlySecureNetworksAllowed())
                {
                    // Fetched once before the loop so every entry is judged against the same
                    // allowed sets.
                    var allowedAuthenticationAlgorithms = configurationProvider.GetAllowedAuthenticationAlgorithms();
                    var allowedCipherAlgorithms = configurationProvider.GetAllowedCipherAlgorithms();

                    foreach (WirelessData wirelessNetwork in wirelessList)
                    {
                        if (wirelessNetwork == null ||
                            IsSSIDInBlackList(wirelessNetwork.SSID) ||
                            !wirelessNetwork.IsSecure(allowedAuthenticationAlgorithms, allowedCipherAlgorithms))
                        {
                            return false;
                        }
                    }
                }

                configurationProvider.SetHomeWirelessNetworks(wirelessList);
                return true;
            }
            catch (ConfigurationSourceException)
            {
                return false;
            }
        }

        /// <summary>
        /// The first failing check decides the code. A null network or empty SSID gives
        /// ERROR_INVALID_PARAMETER. In secure-only mode, a blacklisted SSID then gives
        /// ERROR_IN_BLACKLIST before security is checked, so a blacklisted open network reports
        /// ERROR_IN_BLACKLIST, not ERROR_INVALID_SECURITY.
        /// </summary>
        public DigitalFenceErrorCode AddHomeWirelessNetwork(WirelessData wirelessNetwork)
        {
            if (wirelessNetwork == null)
            {
                return DigitalFenceErrorCode.ERROR_INVALID_PARAMETER;
            }
            
            if(string.IsNullOrEmpty(wirelessNetwork.SSID))
            {
                return DigitalFenceErrorCode.ERROR_INVALID_PARAMETER;
            }

            // Outside secure-only mode the blacklist is not consulted, so any network with a
            // non-empty SSID is added.
            if (configurationProvider.OnlySecureNetworksAllowed())
            {
                if (IsSSIDInBlackList(wirelessNetwork.SSID))
                {
                    return DigitalFenceErrorCode.ERROR_IN_BLACKLIST;
                }

                if (!wirelessNetwork.IsSecure(
                                configurationProvider.GetAllowedAuthenticationAlgorithms(),
                                configurationProvider.GetAllowedCipherAlgorithms()))
                {
                    return DigitalFenceErrorCode.ERROR_INVALID_SECURITY;
                }
            }

            configurationProvider.AddHomeWirelessNetwork(wirelessNetwork);
            return DigitalFenceErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// Removal runs no blacklist or security checks and only needs a non-empty SSID.
        /// </summary>
        public DigitalFenceErrorCode RemoveHomeWirelessNetwork(WirelessData wirelessNetwork)
        {
            if (wirelessNetwork == null)
            {
                return DigitalFenceErrorCode.ERROR_INVALID_PARAMETER;
            }

            if (string.IsNullOrEmpty(wirelessNetwork.SSID))
            {
                return DigitalFenceErrorCode.ERROR_INVALID_PARAMETER;
            }

            configurationProvider.RemoveHomeWirelessNetwork(wirelessNetwork);
            return DigitalFenceErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// Any failure while reading the current connection yields a WirelessData built from two
        /// empty strings, so the UI gets a value instead of a fault.
        /// </summary>
        public WirelessData GetConnectedWirelessNetwork()
        {
            try
            {
                return network.GetCurrentWirelessNetwork();
            }
            catch (Exception)
            {
                return new WirelessData(string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Returns true only when work zone detection is on and the current network matches a work
        /// network. Detection off, no match and any exception all give false.
        /// </summary>
        public bool IsCurrentNetworkAWorkNetwork()
        {
            try
            {
                if (configurationProvider.IsWorkZoneDetectionEnabled())
                {
                    WirelessData wirelessNetwork = network.GetCurrentWirelessNetwork();
                    List<WirelessData> workWirelessList = GetWorkWirelessNetwork();
                    // The match uses WirelessDataComparer for equality, not WirelessData's own
                    // Equals.
                    return workWirelessList.Contains(wirelessNetwork, new WirelessDataComparer());
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tests membership in the provider's SSID blacklist. AddHomeWirelessNetwork and
        /// SetHomeWirelessNetwork call it too.
        /// </summary>
        public bool IsSSIDInBlackList(string ssid)
        {
            return configurationProvider.GetSSIDBlacklist().Contains(ssid);
        }

        /// <summary>
        /// Runs without an instance. Channels that are no longer open are dropped from the shared
        /// list instead of being called.
        /// </summary>
        public static void NotifyConnectionChange(WirelessData wirelessNetwork)
        {
            // The list is shared by every session and the connection watch, so each use of it
            // holds its lock.
            List<IUICallback> callbacks;
            // Copying under the lock lets the calls to clients run outside it, so they do not hold
            // the lock while Subscribe, Unsubscribe or another notification waits for it.
            lock (subscribers) { callbacks = subscribers.ToList(); }
            callbacks.ForEach(
                    callback =>
                    {
                        // Any state other than Opened, such as Closing, Closed or Faulted, gets
                        // the channel removed, which is how ended UI sessions leave the list.
                        if (((ICommunicationObject) callback).State == CommunicationState.Opened)
                        {
                            callback.OnConnectionChanged(wirelessNetwork);
                        }
                        else
                        {
                            lock (subscribers) { subscribers.Remove(callback); }
                        }
                    });
        }

        /// <summary>
        /// Uses the same copy-and-prune pattern as NotifyConnectionChange. The callback carries no
        /// data, so a client that wants the new values must ask again, for example through
        /// GetConfigurationData.
        /// </summary>
        public static void NotifyConfigurationChanged()
        {
            List<IUICallback> callbacks;
            lock (subscribers) { callbacks = subscribers.ToList(); }
            callbacks.ForEach(
                callback =>
                {
                    if (( (ICommunicationObject) callback).State == CommunicationState.Opened)
                    {
                        callback.OnConfigurationChanged();
                    }
                    else
                    {
                        lock (subscribers) { subscribers.Remove(callback); }
                    }
                }
                );
        }

        /// <summary>
        /// Registers the channel of the calling session, so it needs the current OperationContext
        /// and works only inside a service call. Subscribing twice keeps one entry. Any exception
        /// gives false.
        /// </summary>
        public bool Subscribe()
        {
            try
            {
                var callback = OperationContext.Current.GetCallbackChannel<IUICallback>();
                lock (subscribers)
                {
                    if (!subscribers.Contains(callback))
                    {
                        subscribers.Add(callback);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removing a channel that was never added is not an error and still returns true.
        /// </summary>
        public bool Unsubscribe()
        {
            try
            {
                var callback = OperationContext.Current.GetCallbackChannel<IUICallback>();
                lock (subscribers)
                {
                    if (subscribers.Contains(callback))
                    {
                        subscribers.Remove(callback);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A provider failure reads as disabled.
        /// </summary>
        public bool IsHomeZoneDetectionEnabled()
        {
            try
            {
                return configurationProvider.IsHomeZoneDetectionEnabled();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A new EventViewReader is created on each call, so each request reads the log again.
        /// </summary>
        public List<EventLogEntry> GetEventsHistory()
        {
            EventViewReader eventViewer = new EventViewReader();
            try
            {
                return eventViewer.GetRequiredAppLogs();
            }
            catch (Exception e)
            {
                // Reported as a fault, so the UI can tell a failed read from an empty history.
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Passes straight through to the ZoneEngine with no error handling here.
        /// </summary>
        public bool IsInSafeZone()
        {
            return zoneEngine.IsInSafeZone();
        }

        /// <summary>
        /// Fills every field from the provider in one pass. Lists are sorted so the UI shows a
        /// stable order: networks by Name, strings in text order and subnets by their ToString
        /// text. Any exception stops the whole call, and its message travels in a FaultException.
        /// </summary>
        public ConfigurationData GetConfigurationData()
        {
            ConfigurationData configurationData = new ConfigurationData();
            try
            {
                configurationData.PeriodicWakeEnabled = configurationProvider.IsPeriodicWakeEnabled();
                configurationData.SleepDurationSeconds = configurationProvider.GetSleepDurationSeconds();

                configurationData.WorkZoneDetectionEnabled = configurationProvider.IsWorkZoneDetectionEnabled();
                configurationData.WiredNetworkAllowed = configurationProvider.IsWiredNetworkAllowed();
                configurationData.HomeZoneDetectionEnabled = configurationProvider.IsHomeZoneDetectionEnabled();
                configurationData.CheckDomainController = configurationProvider.IsDomainControllerEnabled();

                configurationData.WorkNetworks = configurationProvider.GetWorkWirelessNetworks().OrderBy(x => x.Name).ToList();
                // The cast keeps each numeric value, so each provider value is read as the Dot11
                // enum member with the same number.
                configurationData.SecurityTypes = configurationProvider.GetAllowedAuthenticationAlgorithms().Select(i => (Dot11AuthenticationAlgorithm)i).ToList();
                configurationData.EncryptionTypes = configurationProvider.GetAllowedCipherAlgorithms().Select(i => (Dot11CipherAlgorithm)i).ToList();
                configurationData.NetworkNamesBlackList = configurationProvider.GetSSIDBlacklist().OrderBy(y => y).ToList();

                configurationData.CheckDomainSuffix = configurationProvider.CheckDomainSuffix();
                configurationData.DomainSuffixes = configurationProvider.GetDomainSuffixList().OrderBy(y => y).ToList();
                configurationData.CheckDNSServers = configurationProvider.CheckDNSServers();
                configurationData.DnsServers = configurationProvider.GetDNSServersList().OrderBy(y => y).ToList();

                configurationData.CheckIPSubnets = configurationProvider.CheckIPSubnets();
                // Subnets are ordered by the text their ToString returns, not by any numeric
                // address value.
                configurationData.IPSubnets = configurationProvider.GetIPSubnetsAsStringList().OrderBy(y => y.ToString()).ToList();
            }
            catch (Exception e)
            {
                // A partly read configuration is reported as a fault instead of being shown.
                throw new FaultException(e.Message);
            }
            return configurationData;
        }
    }
}
