/*
 * Holds a profile's subnet-check settings: a flag that turns the check on and the list of subnets
 * it covers, written to XML under fixed element names. Setting either property marks the profile
 * as changed through a static flag on DigitalFencePluginModel, and the constructor's own
 * assignments count too. Validation and summary both walk the list and defer to each Subnet's
 * methods.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace DigitalFenceProfileEditor.Model
{
    public class IPSubnets
    {
        private bool allowCheck;
        private ObservableCollection<Subnet> subnetsList;

        [XmlElement(ElementName = "AllowCheck")]
        public bool AllowCheck
        {
            get { return allowCheck; }
            set
            {
                allowCheck = value;
                DigitalFencePluginModel.IsProfileChanged = true;
            }
        }

        [XmlArray(ElementName = "SubnetsList"), XmlArrayItem(ElementName = "Subnet")]
        public ObservableCollection<Subnet> SubnetsList
        {
            get { return subnetsList; }
            set
            {
                subnetsList = value;
                DigitalFencePluginModel.IsProfileChanged = true;
            }
        }

        public IPSubnets()
        {
            AllowCheck = false;
            SubnetsList = new ObservableCollection<Subnet>();
        }

        public bool IsValidIPSubnets(out string msg)
        {
            msg = "";
            // An empty list is only an error while the check is on, but entries are validated
            // either way.
            if (allowCheck && SubnetsList.Count < 1)
            {
                msg = String.Format(DigitalFenceProfileEditor.Properties.Resources.ListCantBeEmpty, "SubnetsList");
                return false;
            }
            foreach (Subnet s in SubnetsList)
            {
                // Stops at the first bad subnet, leaving msg holding that subnet's message.
                if (!s.IsValidSubnet(out msg))
                    return false;
            }
            return true;
        }

        internal string GetSummary()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append(Utils.Indent(String.Format(Properties.Resources.AllowCheckSubnet, AllowCheck ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1));
            if (allowCheck)
            {
                // With an empty list the header line shows the NA text instead of nothing.
                sb.Append(Utils.Indent(String.Format(Properties.Resources.SubnetList, SubnetsList.Count > 0 ? "" : Properties.Resources.NA), 2));
                foreach (Subnet s in SubnetsList)
                {
                    sb.Append(s.GetSummary());
                }

            }

            return sb.ToString();
        }
    }
}
