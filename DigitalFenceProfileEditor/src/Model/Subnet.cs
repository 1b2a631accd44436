/*
 * Stores a network address and mask pair as plain strings, serialized as XML elements, and builds
 * validation messages and summary lines from them when asked.
 */
using System;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    public class Subnet
    {
        private string networkAddress;
        private string mask;

        [XmlElement(ElementName="NetworkAddress")]
        public string NetworkAddress
        {
            get { return networkAddress; }
            set { networkAddress = value; }
        }

        [XmlElement(ElementName="Mask")]
        public string Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        public override string ToString()
        {
            return NetworkAddress;
        }

        public bool IsValidSubnet(out string msg)
        {
            msg = "";
            // Both fields are checked separately, so one message can name both bad values, with a
            // tab between them.
            if (!Utils.IsValidIPv4(NetworkAddress))
            {
                msg = String.Format(Properties.Resources.InvalidNetworkAddress, NetworkAddress) + "\t";
            }
            if (!Utils.IsValidIPv4(Mask))
            {
                msg += String.Format(Properties.Resources.InvalidMask, Mask);
            }
            // Repeats both checks rather than tracking the earlier ones; true only if both parse
            // as IPv4.
            return Utils.IsValidIPv4(NetworkAddress) && Utils.IsValidIPv4(Mask);
        }

        internal string GetSummary()
        {
            // Level 3 nests each entry one tab under the list header that IPSubnets writes at
            // level 2.
            return Utils.Indent(String.Format(Properties.Resources.NetworkAddress, NetworkAddress) + String.Format(Properties.Resources.Mask, Mask), 3);
        }
    }
}
