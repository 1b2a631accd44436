/*
 * Edits a network's SSID blacklist, which the Network model stores as one string with entries
 * separated by '|'. The constructor splits that string into SSIDBlacklistCollection. The Add, Edit
 * and Delete commands change that collection, Add and Edit through a modal input dialog that
 * receives the collection as InputList. After each command the collection is joined back into the
 * model string.
 */
using Intel.SCSUICommons.Commands;
using DigitalFenceProfileEditor.View;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DigitalFenceProfileEditor.Model;

namespace DigitalFenceProfileEditor.ViewModel
{
    public class SSIDBlackListControlViewModel : ViewModelBase
    {
        private ObservableCollection<string> ssidBlacklistCollection;
        private string selectedSSID;
        /// <summary>
        /// Supplied by the constructor; the SSIDBlacklist property reads and writes this object's
        /// string directly.
        /// </summary>
        private Network model;

        public ICommand AddButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // The dialog view model gets the collection itself, not a copy; the model
                    // string is rebuilt afterwards whether or not anything was added.
                    var ssidBlackListControlInputViewModel = new SSIDBlackListControlInputViewModel { InputList = SSIDBlacklistCollection };
                    CollectionWindowView view = new CollectionWindowView()
                    {
                        DataContext = new CollectionWindowViewModel()
                        {
                            CurrentControl = new InputControlVew() { DataContext = ssidBlackListControlInputViewModel },
                            WindowTitle = Properties.Resources.SSIDBlackListProperties,
                            Width=300,
                            Height = 200
                        }
                    };
                    // Assigned before ShowDialog, which blocks until the dialog closes.
                    ssidBlackListControlInputViewModel.Window = view;
                    view.ShowDialog();
                    SerializeSSIDBlackList();
                });
            }
        }

        public ICommand EditButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // Strings are immutable, so the dialog cannot change the selected entry in
                    // place; any edit must go through the shared InputList.
                    var ssidBlackListControlInputViewModel = new SSIDBlackListControlInputViewModel() { InputList = SSIDBlacklistCollection, CandidateForEdit = SelectedSSID };
                    CollectionWindowView view = new CollectionWindowView()
                    {
                        DataContext = new CollectionWindowViewModel()
                        {
                            CurrentControl = new InputControlVew() { DataContext = ssidBlackListControlInputViewModel },
                            WindowTitle = Properties.Resources.SSIDBlackListProperties,
                            Width = 300,
                            Height = 200
                        }
                    };
                    ssidBlackListControlInputViewModel.Window = view;
                    view.ShowDialog();
                    // Clearing and re-adding the same items in the same order raises
                    // collection-changed events so bound list controls redraw.
                    var copy = new ObservableCollection<string>(SSIDBlacklistCollection);
                    SSIDBlacklistCollection.Clear();
                    foreach (var item in copy)
                    {
                        SSIDBlacklistCollection.Add(item);
                    }
                    SerializeSSIDBlackList();
                },
                c => SSIDBlacklistCollection.Contains(this.SelectedSSID));
            }
        }

        public ICommand DeleteButtonCommand
        {
            get
            {
                // Serializes even when nothing was removed, which rewrites the model string with
                // the same value.
                return new RelayCommand(x => 
                {
                    if (SSIDBlacklistCollection.Contains(SelectedSSID))
                    {
                        SSIDBlacklistCollection.Remove(SelectedSSID);
                        this.SelectedSSID = null;
                        DigitalFencePluginModel.IsProfileChanged = true;
                    }
                    SerializeSSIDBlackList();
                },
                c => SSIDBlacklistCollection.Contains(this.SelectedSSID));
            }
        }

        public ObservableCollection<string> SSIDBlacklistCollection 
        {
            get { return this.ssidBlacklistCollection; }
            set
            {
                ssidBlacklistCollection = value;
                // Replacing the collection does not touch the model string; that only happens when
                // the next command serializes.
                OnPropertyChanged("SSIDBlacklistCollection");
            }
        }

        public string SSIDBlacklist
        {
            get { return this.model.SSIDBlacklist; }
            set 
            {
                this.model.SSIDBlacklist = value;
                OnPropertyChanged("SSIDBlacklist");
            }
        }

        public string SelectedSSID
        {
            get { return selectedSSID; }
            set
            {
                selectedSSID = value;
                OnPropertyChanged("SelectedSSID");
            }
        }

        public SSIDBlackListControlViewModel(Network networkModel)
        {
            this.model = networkModel;
            DeserializeSSIDBlackList();
        }

        /// <summary>
        /// Joins entries with '|' and no trailing separator: ["a","b","c"] gives "a|b|c", and an
        /// empty collection gives the empty string. Each += goes through the SSIDBlacklist setter,
        /// so the model is written and a change is raised once per piece.
        /// </summary>
        private void SerializeSSIDBlackList()
        {
            this.SSIDBlacklist = string.Empty;

            for (int j = 0; j < this.ssidBlacklistCollection.Count; j++)
            {
                this.SSIDBlacklist += this.ssidBlacklistCollection[j];

                if (this.ssidBlacklistCollection.Count > j + 1)
                {
                    this.SSIDBlacklist += "|";
                }
            }
        }

        /// <summary>
        /// Split keeps empty pieces, so "a||b" gives three entries with an empty middle one. A null
        /// or empty string gives an empty collection instead of one empty entry. The field is set
        /// without notification, which is enough inside the constructor.
        /// </summary>
        private void DeserializeSSIDBlackList()
        {
            string[] ssids = null;

            if (!string.IsNullOrEmpty(this.SSIDBlacklist))
            {
                ssids = this.SSIDBlacklist.Split('|');
                this.ssidBlacklistCollection = new ObservableCollection<string>(ssids);
            }
            else
            {
                this.ssidBlacklistCollection = new ObservableCollection<string>();
            }
        }
    }
}
