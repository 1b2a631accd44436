/*
 * Models the network rules of a profile: home-zone detection with its allowed authentication and
 * cipher codes, and work-zone detection with wireless networks, wired access and domain-suffix,
 * DNS and subnet checks. Scalar setters and sub-object list setters raise
 * DigitalFencePluginModel.IsProfileChanged. IsValidNetwork applies the cross-field rules first,
 * then code validity, then delegates to each sub-object and reports the first failure. The summary
 * methods assume validation has passed, because they index the converter tables directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    /// <summary>
    /// The constructor goes through the setters, so creating a Network sets the shared changed flag
    /// to true. All five detection and permission switches start enabled.
    /// </summary>
    [Serializable]
    public class Network
    {
        private bool workZoneDetectionEnabled;
        [XmlElement("WorkZoneDetectionEnabled")]
        public bool WorkZoneDetectionEnabled
        {
            get { return workZoneDetectionEnabled; }
            set { workZoneDetectionEnabled = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        private bool homeZoneDetectionEnabled;
        [XmlElement("HomeZoneDetectionEnabled")]
        public bool HomeZoneDetectionEnabled
        {
            get { return homeZoneDetectionEnabled; }
            set { homeZoneDetectionEnabled = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        private bool allowOnlySecureNetworks;
        [XmlElement("AllowOnlySecureNetworks")]
        public bool AllowOnlySecureNetworks
        {
            get { return allowOnlySecureNetworks; }
            set { allowOnlySecureNetworks = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }
        
        private bool allowWiredNetwork;
        [XmlElement("AllowWiredNetwork")]
        public bool AllowWiredNetwork
        {
            get { return allowWiredNetwork; }
            set { allowWiredNetwork = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        private bool checkDomainController;
        [XmlElement("CheckDomainController")]
        public bool CheckDomainController
        {
            get { return checkDomainController; }
            set { checkDomainController = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        /// <summary>
        /// Stored as one free-form string and not checked by IsValidNetwork.
        /// </summary>
        private string ssidBlackList;
        [XmlElement("SSIDBlacklist")]
        public string SSIDBlacklist
        {
            get { return ssidBlackList; }
            set { ssidBlackList = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }
        

        /// <summary>
        /// Holds keys of AuthenticationValueToNameConverter's table; each one is serialized as an
        /// Int32 element inside AllowedAuthenticationAlgorithms.
        /// </summary>
        [XmlArray(ElementName = "AllowedAuthenticationAlgorithms")]
        [XmlArrayItem(ElementName = "Int32")]
        public ObservableCollection<Int32> AllowedAuthenticationAlgorithms { get; set; }
      
         /// <summary>
         /// Holds keys of EncryptionValueToNameConverter's table, serialized the same way under
         /// AllowedCipherAlgorithms.
         /// </summary>
         [XmlArray(ElementName = "AllowedCipherAlgorithms")]
        [XmlArrayItem(ElementName = "Int32")]
        public ObservableCollection<Int32> AllowedCipherAlgorithms { get; set; }

        /// <summary>
        /// With no XmlArray attribute, XmlSerializer uses the property name as the element name and
        /// WirelessData as the item name. Adding or removing entries does not touch the changed
        /// flag.
        /// </summary>
        public ObservableCollection<WirelessData> WorkWirelessNetwork { get; set; }

        [XmlElement("DomainSuffix")]
        public DomainSuffix DomainSuffix { get; set; }
        
        [XmlElement("DNSServers")]
        public DNSServers DNSServers { get; set; }

        [XmlElement("IPSubnets")]
        public IPSubnets IPSubnets { get; set; }

        public Network()
        {
            WorkZoneDetectionEnabled = true;
            HomeZoneDetectionEnabled = true;
            AllowOnlySecureNetworks = true;
            AllowWiredNetwork = true;
            CheckDomainController = true;
            AllowedAuthenticationAlgorithms = new ObservableCollection<int>();
            AllowedCipherAlgorithms = new ObservableCollection<int>();
            WorkWirelessNetwork = new ObservableCollection<WirelessData>();
            this.DomainSuffix = new DomainSuffix();
            this.DNSServers = new DNSServers();
            this.IPSubnets = new IPSubnets();
            SSIDBlacklist = string.Empty;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets msg and returns false. For
        /// example, with work-zone detection on, wired networks off and no wireless entries, the
        /// result is WirelessWorkNetworkEmpty even if a code is also unknown.
        /// </summary>
        public bool IsValidNetwork(out String msg)
        {
            msg = "";
            // Secure-only home detection needs at least one authentication code and at least one
            // cipher code; both switches must be on for this rule to apply.
            if (homeZoneDetectionEnabled && allowOnlySecureNetworks)
            {
                if (AllowedAuthenticationAlgorithms.Count == 0 || AllowedCipherAlgorithms.Count == 0)
                {
                    msg = Properties.Resources.AllowOnlySecureNetworkCheck;
                    return false;
                }
            }
            if (workZoneDetectionEnabled)
            {
                // When wired connections are allowed, at least one of the four wired checks must
                // be enabled: domain controller, domain suffix, DNS servers or IP subnets.
                if (allowWiredNetwork && !checkDomainController && !this.DomainSuffix.AllowCheck && !this.DNSServers.AllowCheck && !this.IPSubnets.AllowCheck)
                {
                    msg = Properties.Resources.AllowWiredNetworkConnectionCheckListError;
                    return false;
                }
                // When wired connections are not allowed, at least one wireless work network is
                // required.
                if (!allowWiredNetwork && WorkWirelessNetwork.Count < 1)
                {
                    msg = Properties.Resources.WirelessWorkNetworkEmpty;
                    return false;
                }

            }
            // Codes are checked even when the zone using them is disabled. For example,
            // authentication 5 fails, while cipher 5 passes.
            foreach (int i in AllowedAuthenticationAlgorithms)
            {
                if (!Helper.Converters.AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary.ContainsKey(i))
                {
                    msg = Properties.Resources.InvalidAuthenticationAlgorithm;
                    return false;
                }
            }
            foreach (int i in AllowedCipherAlgorithms)
            {
                if (!Helper.Converters.EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary.ContainsKey(i))
                {
                    msg = Properties.Resources.InvalidCipherAlgorithm;
                    return false;
                }
            }

            // Each wireless entry must have a name, an SSID and known codes; a failure gives one
            // generic message without naming the entry.
            foreach (WirelessData item in WorkWirelessNetwork)
            {
                if (!item.IsValidWirelessData())
                {
                    msg = Properties.Resources.InvalidWirelessData;
                    return false;
                }
            }

            // Each sub-validator overwrites msg. These three run last and in this order, so a bad
            // suffix is reported before a bad DNS entry.
            if (!this.DomainSuffix.IsValidSuffix(out msg)) { return false; }
            if (!this.DNSServers.IsValidDNSServers(out msg)) { return false; }
            if (!this.IPSubnets.IsValidIPSubnets(out msg)) { return false; }
            return true;
        }

        /// <summary>
        /// Depth 1 holds the top-level lines, and nested entries go to depth 2 and 3 through
        /// WirelessData.GetSummary and the sub-objects. Everything after the first line appears
        /// only when work-zone detection is on.
        /// </summary>
        internal string GetWorkZoneDetectionSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utils.Indent(string.Format(Properties.Resources.WorkZoneDetection, workZoneDetectionEnabled ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
            if (workZoneDetectionEnabled)
            {
                // The list header receives an empty argument when there are entries, or NA when
                // the list is empty.
                sb.Append(Utils.Indent(string.Format(Properties.Resources.WirelessWorkNetworks, WorkWirelessNetwork.Count > 0 ? "" : Properties.Resources.NA) , 1));
                foreach (WirelessData data in WorkWirelessNetwork)
                {
                    sb.Append(data.GetSummary());
                }
                sb.Append(Utils.Indent(string.Format(Properties.Resources.AllowWiredNetwork, allowWiredNetwork ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
                sb.Append(Utils.Indent(string.Format(Properties.Resources.CheckDomainController, checkDomainController ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
                sb.Append(this.DomainSuffix.GetSummary());
                sb.Append(this.DNSServers.GetSummary());
                sb.Append(this.IPSubnets.GetSummary());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists the names of allowed codes at depth 2 below their headers; only the enabled line
        /// appears when home detection is off.
        /// </summary>
        internal string GetHomeZoneDetectionSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utils.Indent(string.Format(Properties.Resources.HomeZoneDetection, homeZoneDetectionEnabled ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
            if (homeZoneDetectionEnabled)
            {
                sb.Append(Utils.Indent(string.Format(Properties.Resources.AllowOnlySecureNetworks, allowOnlySecureNetworks ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
                sb.Append(Utils.Indent(string.Format(Properties.Resources.AllowedAuthenticationAlgorithms, AllowedAuthenticationAlgorithms.Count > 0 ? "" : Properties.Resources.NA), 1));
                foreach (int i in AllowedAuthenticationAlgorithms)
                {
                    // Indexing the table throws KeyNotFoundException for a code that
                    // IsValidNetwork would reject, so this needs valid data.
                    sb.Append(Utils.Indent(Helper.Converters.AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary[i], 2));
                    
                }
                sb.Append(Utils.Indent(string.Format(Properties.Resources.AllowedCipherAlgorithms, AllowedCipherAlgorithms.Count > 0 ? "" : Properties.Resources.NA), 1));
                foreach (int i in AllowedCipherAlgorithms)
                {
                    sb.Append(Utils.Indent(Helper.Converters.EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary[i], 2));
                    
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// One wireless work network: a display name, an SSID and the authentication and cipher codes
    /// it uses.
    /// </summary>
    [Serializable]
    public class WirelessData
    {
        [XmlElement("SSID")]
        public string SSID { set; get; }
        
        [XmlElement("Name")]
        public string Name { set; get; }

		[XmlElement("AuthenticationAlgorithm")]
        public int AuthenticationAlgorithm { set; get; }
		
		[XmlElement("CipherAlgorithm")]
        public int CipherAlgorithm { set; get; }

		[XmlElement("SecurityEnabled")]
        public bool SecurityEnabled { set; get; }

        public override string ToString()
        {
            // The name is what list controls show for an entry.
            return Name;
        }
        /// <summary>
        /// Equality uses only the SSID, so two entries with different names but the same SSID count
        /// as equal, for example in Contains or Remove on the collection.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is WirelessData))
            {
                return false;
            }
             WirelessData other = obj as WirelessData;
             return other.SSID == this.SSID;
        }

        /// <summary>
        /// Name and SSID must contain non-whitespace text, and both codes must be table keys;
        /// SecurityEnabled is not checked.
        /// </summary>
        public bool IsValidWirelessData()
        {
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(SSID)
                || !Helper.Converters.AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary.ContainsKey(AuthenticationAlgorithm)
                || !Helper.Converters.EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary.ContainsKey(CipherAlgorithm))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Writes the name at depth 2 and the details at depth 3. The two table lookups throw for
        /// unknown codes, so the entry must already be valid.
        /// </summary>
        internal string GetSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utils.Indent(string.Format(Properties.Resources.WirelessNetwork, Name), 2));
            sb.Append(Utils.Indent(string.Format(Properties.Resources.SSID, SSID), 3));
            sb.Append(Utils.Indent(string.Format(Properties.Resources.SecurityType, Helper.Converters.AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary[AuthenticationAlgorithm]), 3));
            sb.Append(Utils.Indent(string.Format(Properties.Resources.EncryptionType, Helper.Converters.EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary[CipherAlgorithm]), 3));
            sb.Append(Utils.Indent(string.Format(Properties.Resources.SecureEnabled, SecurityEnabled), 3));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Optional work-zone check against DNS domain suffixes. Changing AllowCheck or replacing the
    /// list raises the changed flag; editing the list's items does not.
    /// </summary>
    public class DomainSuffix
    {
        [XmlIgnore]
        private bool allowCheck;
        [XmlElement("AllowCheck")]
        public bool AllowCheck
        {
            get { return allowCheck; }
            set { allowCheck = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        private ObservableCollection<string> suffixList;
        [XmlArray(ElementName = "SuffixList")]
        [XmlArrayItem(ElementName = "Suffix")]
        public ObservableCollection<string> SuffixList
        {
            get { return suffixList; }
            set
            {
                suffixList = value;
                DigitalFencePluginModel.IsProfileChanged = true;
            }
        }

        public DomainSuffix()
		{
			AllowCheck = false;
			SuffixList = new ObservableCollection<string>();
		}

        /// <summary>
        /// An empty list fails only when AllowCheck is on. Entries are validated regardless: each
        /// must be non-blank, and Uri.CheckHostName must recognise it, so "corp.example.com" passes
        /// and "bad name" does not.
        /// </summary>
        public bool IsValidSuffix(out String msg)
        {
            msg = "";
            if (allowCheck && SuffixList.Count < 1)
            {
                // The literal list name is the format argument, and the message names the
                // offending item.
                msg = string.Format(Properties.Resources.ListCantBeEmpty, "SuffixList");
                return false;
            }
            foreach (string item in SuffixList)
            {
                if (string.IsNullOrWhiteSpace(item) || Uri.CheckHostName(item) == UriHostNameType.Unknown) 
                {
                    msg = string.Format(Properties.Resources.InvalidDomainSuffix, item);
                    return false; 
                }
            }
            return true;
        }

        /// <summary>
        /// The suffix list appears at depth 2 and 3 only when the check is enabled.
        /// </summary>
        internal string GetSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utils.Indent(string.Format(Properties.Resources.AllowCheckDomainSuffix, allowCheck ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
            if (allowCheck)
            {
                sb.Append(Utils.Indent(string.Format(Properties.Resources.DomainsSuffixList, SuffixList.Count > 0 ? "" : Properties.Resources.NA), 2));
                foreach (string item in SuffixList)
                {
                    sb.Append(Utils.Indent(item, 3));
                }
            }
            return sb.ToString();
        }
    }


    /// <summary>
    /// Optional work-zone check against DNS server addresses. It has the same rules as
    /// DomainSuffix, except that entries are checked by Utils.IsValidIPv4.
    /// </summary>
    public class DNSServers
    {
        private bool allowCheck;
        [XmlElement("AllowCheck")]
        public bool AllowCheck
        {
            get { return allowCheck; }
            set { allowCheck = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }


        private ObservableCollection<string> dnsList;
        [XmlArray(ElementName = "DNSList")]
        [XmlArrayItem(ElementName = "DNS")]
        public ObservableCollection<string> DNSList 
        {
            get { return dnsList; }
            set 
            {
                dnsList = value;
                DigitalFencePluginModel.IsProfileChanged = true;
            }
        }

        public DNSServers()
		{
			AllowCheck = false;
			DNSList = new ObservableCollection<string>();
		}

        /// <summary>
        /// An empty list fails only when AllowCheck is on, but every entry must pass
        /// Utils.IsValidIPv4 regardless. The InvalidDNS message does not name the entry.
        /// </summary>
        public bool IsValidDNSServers(out String msg)
        {
            msg = "";
            if (allowCheck && DNSList.Count < 1)
            {
                msg = string.Format(Properties.Resources.ListCantBeEmpty, "DNSList");
                return false;
            }
            foreach (string item in DNSList)
            {
                if (!Utils.IsValidIPv4(item))
                {
                    msg = Properties.Resources.InvalidDNS;
                    return false;
                }
            }
            return true;
        }

        internal string GetSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utils.Indent(string.Format(Properties.Resources.AllowCheckDNSServers, allowCheck ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
            if (allowCheck)
            {
                sb.Append(Utils.Indent(string.Format(Properties.Resources.DNSServersList, DNSList.Count > 0 ? "" : Properties.Resources.NA), 2));
                foreach (string item in DNSList)
                {
                    sb.Append(Utils.Indent(item, 3));
                }
            }
            return sb.ToString();
        }



    }
}
