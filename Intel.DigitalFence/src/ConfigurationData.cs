/*
 * Carries a snapshot of the service's zone settings to the UI process as a data contract.
 * DefaultUIService.GetConfigurationData fills every member, sorting the lists, and the whole
 * object crosses the named pipe in one reply. Each Check flag sits next to the list it governs, so
 * the UI can see both whether a test is on and what it tests against.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.DigitalFence
{
    /// <summary>
    /// Only members marked DataMember are serialized, so a property added without the attribute
    /// reaches the UI at its default value.
    /// </summary>
    [DataContract]
    public class ConfigurationData
    {
        [DataMember]
        public bool PeriodicWakeEnabled { get; set; }
        [DataMember]                
        public int SleepDurationSeconds { get; set; }
        [DataMember]                
        public bool WorkZoneDetectionEnabled { get; set; }
        [DataMember]                
        public bool WiredNetworkAllowed { get; set; }
        [DataMember]                
        public bool HomeZoneDetectionEnabled { get; set; }
        [DataMember]                
        public bool CheckDomainController { get; set; }
        [DataMember]
        public List<WirelessData> WorkNetworks { get; set; }
        [DataMember]
        public List<Dot11AuthenticationAlgorithm> SecurityTypes { get; set; }
        [DataMember]
        public List<Dot11CipherAlgorithm> EncryptionTypes { get; set; }
        [DataMember]
        public List<string> NetworkNamesBlackList { get; set; }
        [DataMember]
        public bool CheckDomainSuffix { get; set; }
        [DataMember]
        public List<string> DomainSuffixes { get; set; }
        [DataMember]
        public bool CheckDNSServers { get; set; }
        [DataMember]
        public List<string> DnsServers { get; set; }
        [DataMember]
        public bool CheckIPSubnets { get; set; }
        [DataMember]
        public List<SubnetString> IPSubnets { get; set; }
    }
}
