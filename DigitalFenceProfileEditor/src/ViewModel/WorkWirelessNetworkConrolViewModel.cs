/*
 * Manages the list of work wireless networks shown in a grid, with Add, Edit and Delete commands.
 * WorkWirelessNetwork must be assigned before any command or its enabled check runs. A single
 * WirelessDataControlViewModel, created in the constructor, serves every add and edit dialog; each
 * command points its WD at the entry to fill or change, and its Window at a new
 * CollectionWindowView, before ShowDialog. Add inserts the filled entry at the top only when it
 * passes IsValidWirelessData and is not already listed. Edit lets the dialog change the selected
 * entry in place and then rebuilds the list.
 */
using Intel.SCSUICommons.Commands;
using DigitalFenceProfileEditor.Model;
using DigitalFenceProfileEditor.Properties;
using DigitalFenceProfileEditor.View;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DigitalFenceProfileEditor.ViewModel
{
    public class WorkWirelessNetworkConrolViewModel : ViewModelBase
    {
        private WirelessData selectedWirelessData;
        private ObservableCollection<WirelessData> workWirelessNetwork;
        /// <summary>
        /// Static, so one lock object is shared by every instance; it guards the list updates made
        /// after each dialog returns.
        /// </summary>
        private static object locker = new object();
        public string NameOfWirlessData { get { return Resources.WirelessNameTiltel.TrimEnd(':'); } }
        public string SSIDName { get { return Resources.WirelessSSID.TrimEnd(':'); } }
        public string AuthenticationAlgorethmName { get { return Resources.WirelessAuthenticationMethod.TrimEnd(':'); } }
        public string CipherAlgorithmName { get { return Resources.WirelessEncryptionMethod.TrimEnd(':'); } }
        public string SecurityEnabledName { get { return Resources.WirelessSecurityEnabled.TrimEnd(':'); } }
        public string WirelessNetworkInputName { get { return Resources.WirelessNetworkInputName; } }

        public double CellMinWidth { get { return 150; } }
        public WirelessDataControlViewModel WDViewModel { get; private set; }

        public ICommand AddButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    WirelessData tmpWorkWirelessNetwork = new WirelessData();
                    // WD is set before the view is built; OK copies the form into this new object,
                    // while Cancel leaves it as constructed.
                    this.WDViewModel.WD = tmpWorkWirelessNetwork; 
                    CollectionWindowView view = new CollectionWindowView()
                    {
                        DataContext = new CollectionWindowViewModel()
                        {
                            CurrentControl = new WirelessDataControlView() { DataContext = this.WDViewModel },
                            WindowTitle = Resources.NetworkProperties,
                            Height = 300,
                            Width=400
                        }
                    };
                    this.WDViewModel.Window = view;
                    view.ShowDialog();
                    lock (locker)
                    {
                        if (tmpWorkWirelessNetwork != null)
                        {
                            // A cancelled dialog leaves the new object unfilled, so it is added
                            // only if it passes IsValidWirelessData and is not already in the list
                            // by Contains.
                            if (tmpWorkWirelessNetwork.IsValidWirelessData() && !WorkWirelessNetwork.Contains(tmpWorkWirelessNetwork))
                            {
                                WorkWirelessNetwork.Insert(0, tmpWorkWirelessNetwork);
                                DigitalFencePluginModel.IsProfileChanged = true;
                            }
                            tmpWorkWirelessNetwork = null;
                        }
                    }
                });
            }
        }

        public ICommand DeleteButtonCommand
        {
            get
            {
                return new RelayCommand(x => 
                {
                    // The profile is marked changed and the selection cleared even when the
                    // selected item was not found.
                    if (WorkWirelessNetwork.Contains(SelectedWirelessData))
                    { 
                        WorkWirelessNetwork.Remove(SelectedWirelessData); 
                    }
                    DigitalFencePluginModel.IsProfileChanged = true;
                    this.SelectedWirelessData = null;
                },
                c => WorkWirelessNetwork.Contains(this.SelectedWirelessData));
            }
        }

        public ICommand EditButtonCommand
        {
            get
            {
                return new RelayCommand(x => 
                {
                    // WD is the list entry itself, so OK writes into it directly; the fields are
                    // seeded from it because WDViewModel resets them whenever a dialog closes.
                    this.WDViewModel.WD = SelectedWirelessData;
                    this.WDViewModel.SSID = SelectedWirelessData.SSID;
                    this.WDViewModel.Name = SelectedWirelessData.Name;
                    this.WDViewModel.AuthenticationAlgorithm = SelectedWirelessData.AuthenticationAlgorithm;
                    this.WDViewModel.CipherAlgorithm = SelectedWirelessData.CipherAlgorithm;
                    this.WDViewModel.SecurityEnabled = SelectedWirelessData.SecurityEnabled;
                  
                    CollectionWindowView view = new CollectionWindowView()
                    {
                        DataContext = new CollectionWindowViewModel()
                        {
                            CurrentControl = new WirelessDataControlView() { DataContext = this.WDViewModel },
                            WindowTitle = Resources.NetworkProperties
                        }
                    };
                    this.WDViewModel.Window = view;
                    view.ShowDialog();
                    lock (locker)
                    {
                        // The dialog changes an existing entry, not the collection, so re-adding
                        // the same items in order raises collection-changed events for the grid.
                        var copy = new ObservableCollection<WirelessData>(WorkWirelessNetwork);
                        WorkWirelessNetwork.Clear();
                        foreach (var item in copy)
                        {
                            WorkWirelessNetwork.Add(item);
                        }
                        this.SelectedWirelessData = null;
                    }
                },
                c => WorkWirelessNetwork.Contains(this.SelectedWirelessData));
            }
        }

        public WirelessData SelectedWirelessData
        {
            get { return this.selectedWirelessData; }
            set
            {
                this.selectedWirelessData = value;
                this.OnPropertyChanged("SelectedWirelessData");
            }
        }
        /// <summary>
        /// The commands and their enabled checks dereference this collection, so it must be set
        /// before they are used.
        /// </summary>
        public ObservableCollection<WirelessData> WorkWirelessNetwork { get { return this.workWirelessNetwork; } set { this.workWirelessNetwork = value; this.OnPropertyChanged("WorkWirelessNetwork"); } }
        public WorkWirelessNetworkConrolViewModel() { this.WDViewModel = new WirelessDataControlViewModel(); }
    }
}
