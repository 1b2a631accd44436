using System.Net;
using System.Runtime.Serialization;

namespace Intel.DigitalFence
{
    /// <summary>
    /// An IP subnet: an address and its mask.
    /// </summary>
    public class Subnet
    {
        public IPAddress Address { get; private set; }
        public IPAddress Mask { get; private set; }

        public Subnet(IPAddress address, IPAddress mask)
        {
            Address = address;
            Mask = mask;
        }

        /// <summary>
        /// Reads the text form written by ToString: "address/mask".
        /// </summary>
        public static Subnet Parse(string text)
        {
            string[] parts = text.Split('/');
            return new Subnet(IPAddress.Parse(parts[0]), IPAddress.Parse(parts[1]));
        }

        /// <summary>
        /// True when the address lies in this subnet: the masked address equals the masked subnet address.
        /// </summary>
        public bool Contains(IPAddress address)
        {
            byte[] subnetBytes = Address.GetAddressBytes();
            byte[] maskBytes = Mask.GetAddressBytes();
            byte[] addressBytes = address.GetAddressBytes();
            if (addressBytes.Length != subnetBytes.Length || maskBytes.Length != subnetBytes.Length)
                return false;

            for (int i = 0; i < subnetBytes.Length; i++)
            {
                if ((addressBytes[i] & maskBytes[i]) != (subnetBytes[i] & maskBytes[i]))
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Address + "/" + Mask;
        }
    }

    /// <summary>
    /// The text form of one subnet, for the UI.
    /// </summary>
    [DataContract]
    public class SubnetString
    {
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string Mask { get; set; }

        public SubnetString(Subnet subnet)
        {
            Address = subnet.Address.ToString();
            Mask = subnet.Mask.ToString();
        }

        public override string ToString()
        {
            return Address + "/" + Mask;
        }
    }
}
