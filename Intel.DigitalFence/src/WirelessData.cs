using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intel.DigitalFence
{
    /// <summary>
    /// Authentication algorithms, with the Native Wifi (DOT11_AUTH_ALGORITHM) values.
    /// </summary>
    public enum Dot11AuthenticationAlgorithm
    {
        Open = 1,
        SharedKey = 2,
        Wpa = 3,
        Wpa_PSK = 4,
        Wpa_None = 5,
        RSNA = 6,
        RSNA_PSK = 7
    }

    /// <summary>
    /// Cipher algorithms, with the Native Wifi (DOT11_CIPHER_ALGORITHM) values.
    /// </summary>
    public enum Dot11CipherAlgorithm
    {
        None = 0x00,
        WEP40 = 0x01,
        TKIP = 0x02,
        CCMP = 0x04,
        WEP104 = 0x05,
        WPA = 0x100,
        WEP = 0x101
    }

    /// <summary>
    /// A wireless network: its SSID, its profile name and its security.
    /// </summary>
    [DataContract]
    public class WirelessData
    {
        [DataMember]
        public string SSID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool SecurityEnabled { get; set; }
        [DataMember]
        public Dot11AuthenticationAlgorithm AuthenticationAlgorithm { get; set; }
        [DataMember]
        public Dot11CipherAlgorithm CipherAlgorithm { get; set; }

        public WirelessData(string ssid, string name)
        {
            SSID = ssid;
            Name = name;
        }

        public WirelessData(string ssid, string name, bool securityEnabled,
            Dot11AuthenticationAlgorithm authenticationAlgorithm, Dot11CipherAlgorithm cipherAlgorithm)
            : this(ssid, name)
        {
            SecurityEnabled = securityEnabled;
            AuthenticationAlgorithm = authenticationAlgorithm;
            CipherAlgorithm = cipherAlgorithm;
        }

        /// <summary>
        /// Secure when security is on and both algorithms are allowed.
        /// </summary>
        public bool IsSecure(List<int> allowedAuthenticationAlgorithms, List<int> allowedCipherAlgorithms)
        {
            return SecurityEnabled &&
                allowedAuthenticationAlgorithms.Contains((int)AuthenticationAlgorithm) &&
                allowedCipherAlgorithms.Contains((int)CipherAlgorithm);
        }
    }

    /// <summary>
    /// Two networks are the same when SSID, authentication and cipher all match, so an open
    /// network that copies an SSID is not taken for the listed one.
    /// </summary>
    public class WirelessDataComparer : IEqualityComparer<WirelessData>
    {
        public bool Equals(WirelessData x, WirelessData y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.SSID == y.SSID &&
                x.AuthenticationAlgorithm == y.AuthenticationAlgorithm &&
                x.CipherAlgorithm == y.CipherAlgorithm;
        }

        public int GetHashCode(WirelessData obj)
        {
            return obj.SSID == null ? 0 : obj.SSID.GetHashCode();
        }
    }
}
