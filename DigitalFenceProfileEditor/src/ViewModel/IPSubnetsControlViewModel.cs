/*
 * Backs the list of IP subnets in a profile through Add, Edit and Delete commands that act on the
 * SubnetsList of an IPSubnets model. That model must be given through Model before any list, flag
 * or command is read. Add and Edit open a modal CollectionWindowView holding an
 * IPSubnetsInputControlViewModel that receives the same collection and a candidate Subnet, and
 * this class refreshes bindings after the dialog returns. Every command needs the model's
 * AllowCheck to be true, and Edit and Delete also need a selected subnet that is present in the
 * list.
 */
using Intel.SCSUICommons.Commands;
using DigitalFenceProfileEditor.Model;
using DigitalFenceProfileEditor.Properties;
using DigitalFenceProfileEditor.View;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace DigitalFenceProfileEditor.ViewModel
{
    class IPSubnetsControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until the Model setter runs; SubnetsList and AllowCheck dereference it, so reading
        /// either earlier throws a NullReferenceException.
        /// </summary>
        private IPSubnets model;
        private Subnet selectedSubne;

        public string MaskName { get { return Resources.MaskName; } }
        public string NetworkAddressName { get { return Resources.NetworkAddressName; } }
        public string AllowCheckIPSubnetName { get { return Resources.AllowCheckIPSubnetName; } }
        /// <summary>
        /// TrimEnd removes every trailing colon from the label text, so a label written as "Name:"
        /// becomes the column title "Name".
        /// </summary>
        public string MaskNameTitle { get { return Resources.MaskName.TrimEnd(':'); } }
        public string NetworkAddressNameTitle { get { return Resources.NetworkAddressName.TrimEnd(':'); } }
        public double LableWidth { get { return 180; } }
        public ICommand AddButtonCommand
        {
            get
            {
                // The candidate is a new empty Subnet, and the input view model inserts it at the
                // top of the shared list only when OK is pressed with values that no entry holds,
                // so a cancelled dialog adds nothing.
                return new RelayCommand(x => 
                {
                    var ipSubentsInputControlViewModel = new IPSubnetsInputControlViewModel { SubnetsList = this.SubnetsList, CandidateSubnet = new Subnet() };
                    CollectionWindowView view = new CollectionWindowView()
                    {
                        DataContext = new CollectionWindowViewModel()
                        {
                            CurrentControl = new IPSubnetsInputControlView() { DataContext = ipSubentsInputControlViewModel },
                            WindowTitle = Resources.IPSubnetProperties,
                            Width = 300,
                            Height = 200,
                        }
                    };
                    // Assigned before ShowDialog, which blocks until the dialog closes; the input
                    // view model closes the window through this reference from its OK and Cancel
                    // commands.
                    ipSubentsInputControlViewModel.Window = view;
                    view.ShowDialog();
                    // Raised once the modal dialog has returned, so controls bound to
                    // SelectedSubnet read it again.
                    this.OnPropertyChanged("SelectedSubnet");
                }, c => this.AllowCheck);
            }
        }

        public ICommand EditButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
               {
                   // The selected Subnet object itself is the candidate, so OK overwrites its Mask
                   // and NetworkAddress in place; the current values seed the input fields.
                   var ipSubentsInputControlViewModel = new IPSubnetsInputControlViewModel() 
                   { 
                       SubnetsList = this.SubnetsList,
                       CandidateSubnet = this.SelectedSubnet, 
                       NetworkAddress = this.SelectedSubnet.NetworkAddress,
                       Mask = this.SelectedSubnet.Mask
                   };
                   CollectionWindowView view = new CollectionWindowView()
                   {
                       DataContext = new CollectionWindowViewModel()
                       {
                           CurrentControl = new IPSubnetsInputControlView() { DataContext = ipSubentsInputControlViewModel },
                           WindowTitle = Resources.IPSubnetProperties,
                           Width = 300,
                           Height = 200,
                       }
                   };
                   ipSubentsInputControlViewModel.Window = view;
                   view.ShowDialog();
                   // The dialog changes an existing item rather than the collection, so clearing
                   // and re-adding the same items in the same order raises collection-changed
                   // events that make bound list controls redraw every row.
                   var copy = new ObservableCollection<Subnet>(SubnetsList);
                   SubnetsList.Clear();
                   foreach (var item in copy)
                   {
                       SubnetsList.Add(item);
                   }
               },
              c => this.AllowCheck && this.SubnetsList.Contains(this.SelectedSubnet));
            }
        }
        public ICommand DeleteButtonCommand
        {
            get
            {
                return new RelayCommand(x => 
                {
                    // A null or stale selection makes this a no-op, and the profile is marked
                    // changed only when an item was actually removed; the selection is cleared in
                    // both cases.
                    if (SubnetsList.Contains(SelectedSubnet))
                    {
                        SubnetsList.Remove(SelectedSubnet);
                        DigitalFencePluginModel.IsProfileChanged = true;
                    }
                    this.SelectedSubnet = null;
                } ,
                    c => this.AllowCheck && this.SubnetsList.Contains(this.SelectedSubnet));
            }
        }
        public IPSubnets Model { set { this.model = value; } }
        public ObservableCollection<Subnet> SubnetsList
        {
            get { return model.SubnetsList; }
            // Replaces the model's collection itself, so later Add and Edit dialogs work on the
            // new one.
            set { model.SubnetsList = value; this.OnPropertyChanged("SubnetsList");  }
        }
        public Subnet SelectedSubnet
        {
            get { return this.selectedSubne; }
            set { this.selectedSubne = value; this.OnPropertyChanged("SelectedSubnet"); }
        }
        public bool AllowCheck
        {
            get  
            {
                return this.model.AllowCheck; 
            }
            set
            {
                this.model.AllowCheck = value;
                this.OnPropertyChanged("AllowCheck");
            }
        }


        public string Error
        {
            get;
            private set;
        }
    }
}
