using Intel.SCSUICommons.Commands;
using DigitalFenceProfileEditor.Model;
using DigitalFenceProfileEditor.Properties;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DigitalFenceProfileEditor.ViewModel
{
    /// <summary>
    /// Dialog model shared by add and edit of a subnet; the caller supplies the shared list and the
    /// Subnet to fill.
    /// </summary>
    public class IPSubnetsInputControlViewModel : ViewModelBase
    {
        private string networkAddress;
        private string mask;

        internal Window Window
        {
            get;
            set;
        }
        public string MaskName { get { return Resources.MaskName; } }

        public string NetworkAddressName { get { return Resources.NetworkAddressName; } }

        public string NetworkAddress { get { return this.networkAddress; } set { this.networkAddress = value; this.OnPropertyChanged("NetworkAddress"); } }

        public string Mask { get { return this.mask; } set { this.mask = value; this.OnPropertyChanged("Mask"); } }

        public ObservableCollection<Subnet> SubnetsList { get; set; }

        public Subnet CandidateSubnet { get; set; }

        public ICommand OKButtonCommand
        {
            get
            {
                return new RelayCommand(x => 
                {
                    // Looks for any entry with the same mask and address before the candidate is
                    // written, so an edit that leaves the values unchanged finds the candidate itself.
                    var existingSubnet = this.SubnetsList.Where(subnet => subnet.Mask == this.Mask && subnet.NetworkAddress == this.NetworkAddress).FirstOrDefault();

                    // Only values that no entry holds yet are written; a new subnet is inserted at
                    // the top of the list, an edited one changes in place. An exact duplicate of an
                    // existing entry is silently dropped.
                    if (existingSubnet == null)
                    {
                        this.CandidateSubnet.Mask = this.Mask;
                        this.CandidateSubnet.NetworkAddress = this.NetworkAddress;
                        if (!this.SubnetsList.Contains(this.CandidateSubnet))
                        {
                            SubnetsList.Insert(0, this.CandidateSubnet);
                        }
                        DigitalFencePluginModel.IsProfileChanged = true;
                    }
                    // Fields are cleared so a reused dialog model starts empty.
                    this.NetworkAddress = this.Mask = null;
                    if (Window != null)
                    {
                        Window.Close();
                    }
                },
                    c => this.ValidAddress() && this.ValidMask());
            }
        }

        public ICommand CancelButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    this.NetworkAddress = this.Mask = null;
                    if (Window != null)
                    {
                        Window.Close();
                    }
                });
            }
        }

        private bool ValidAddress()
        {
            return Utils.IsValidIPv4(this.NetworkAddress);
        }

        private bool ValidMask()
        {
            return Utils.IsValidIPv4(this.Mask);
        }
    }
}
