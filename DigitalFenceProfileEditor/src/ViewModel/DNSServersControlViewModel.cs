/*
 * Backs the DNS server list editor: the list and the AllowCheck switch are read from and written
 * to the DNSServers object passed through Model, which must be set before any binding reads them.
 * Add and Edit open a modal window hosting a DNSInputControlViewModel that points at that same
 * list, so the input view model's OK command changes the model's collection directly and this
 * class only refreshes it afterwards. Delete removes the selected entry itself. Every command is
 * usable only while AllowCheck is true, and Edit and Delete also need SelectedDNS to be an item of
 * the list.
 */
namespace DigitalFenceProfileEditor.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DigitalFenceProfileEditor.Model;
    using DigitalFenceProfileEditor.Properties;
    using DigitalFenceProfileEditor.View;
    using Intel.SCSUICommons.Controls;

    /// <summary>
    /// DNS Servers control Model
    /// </summary>
    public class DNSServersControlViewModel : ViewModelBase
    {
        /// <summary> The DNS servers model</summary>
        private DNSServers model;

        /// <summary> The selected DNS</summary>
        private string selectedDNS;

        /// <summary>
        /// Gets DNS Name, to use in UI
        /// </summary>
        public string DNSName
        {
            get
            {
                return Resources.DNSName;
            }
        }

        /// <summary>
        /// Gets AllowCheck, to use in UI
        /// </summary>
        public string AllowCheckDomainSufixName
        {
            get
            {
                return Resources.AllowCheckDNSServerName;
            }
        }

        /// <summary>
        /// Gets title of DNS collection control
        /// </summary>
        public string DNSNameTitle
        {
            get
            { // display only without the last : character
                // TrimEnd removes every trailing colon, so a label of "Servers:" becomes "Servers"
                // while colons elsewhere in the text stay.
                return Resources.DNSName.TrimEnd(new char[] { ':' });
            }
        }

        /// <summary>
        /// Gets add button command
        /// </summary>
        public ICommand AddButtonCommand
        {
            get
            {
                // A new RelayCommand is built on each read of this property; the second delegate
                // enables it only while AllowCheck is true.
                return new Intel.SCSUICommons.Commands.RelayCommand(
                    x =>
                    {
                        // Sharing DNSList by reference lets the dialog's OK command insert the new
                        // address straight into the model, at index 0, and skip it if the same
                        // string is already present.
                        DNSInputControlViewModel dnsControlViewModel = new DNSInputControlViewModel()
                        {
                            InputList = this.DNSList
                        };

                        CollectionWindowView window = new CollectionWindowView()
                        {
                            DataContext = new CollectionWindowViewModel
                            {
                                CurrentControl = new InputControlVew()
                                    {
                                        DataContext = dnsControlViewModel
                                    },
                                    WindowTitle = Resources.DNSProperties,
                                    Width = 300.0,
                                    Height = 200.0
                            }
                        };

                        // The input view model needs the window reference so its OK and Cancel
                        // commands can close it; ShowDialog blocks until then.
                        dnsControlViewModel.Window = window;
                        window.ShowDialog();
                    },
                        c => this.AllowCheck);
            }
        }

        /// <summary>
        /// Gets edition button command
        /// </summary>
        public ICommand EditButtonCommand
        {
            get
            {
                return new Intel.SCSUICommons.Commands.RelayCommand(
                x =>
                {
                    // Setting CandidateForEdit to a non-blank value switches the input view model
                    // to edit mode and preloads Input, so OK replaces the entry at its old index
                    // instead of inserting at the top.
                    DNSInputControlViewModel dnsControlViewModel = new DNSInputControlViewModel()
                    {
                        InputList = this.DNSList,
                        CandidateForEdit = this.SelectedDNS
                    };

                    CollectionWindowView window = new CollectionWindowView()
                    {
                        DataContext = new CollectionWindowViewModel
                        {
                            CurrentControl = new InputControlVew()
                            {
                                DataContext = dnsControlViewModel
                            },
                            WindowTitle = Resources.DNSProperties,
                            Width = 300.0,
                            Height = 200.0
                        }
                    };

                    dnsControlViewModel.Window = window;

                    window.ShowDialog();

                    // Copying, clearing and re-adding the entries raises a Reset and then one Add
                    // per item on the same collection, so views bound to DNSList re-read every
                    // item, including one replaced in place; this runs even when the dialog was
                    // cancelled.
                    ObservableCollection<string> newCollection = new ObservableCollection<string>(this.DNSList);
                    this.DNSList.Clear();
                    foreach (string server in newCollection)
                    {
                        this.DNSList.Add(server);
                    }
                },
                    c => this.AllowCheck && this.DNSList.Contains(this.SelectedDNS));
            }
        }

        /// <summary>
        /// Gets delete button command
        /// </summary>
        public ICommand DeleteButtonCommand
        {
            get
            {
                return new Intel.SCSUICommons.Commands.RelayCommand(
                    x =>
                    {
                        if (this.DNSList.Contains(this.SelectedDNS))
                        {
                            // Remove drops only the first matching entry; clearing the selection
                            // afterwards makes the Edit and Delete guards fail until another item
                            // is picked.
                            this.DNSList.Remove(this.SelectedDNS);
                            this.SelectedDNS = null;
                            // The flag is static on DigitalFencePluginModel, so it marks the whole
                            // profile as changed.
                            DigitalFencePluginModel.IsProfileChanged = true;
                        }

                    },
                        c => this.AllowCheck && this.DNSList.Contains(this.SelectedDNS));
            }
        }

        /// <summary>
        /// Sets the model.
        /// </summary>
        public DNSServers Model
        {
            set
            {
                // There is no getter; AllowCheck and DNSList dereference this field, so they
                // cannot be read before Model is assigned.
                this.model = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to allow DNS server checking
        /// </summary>
        public bool AllowCheck
        {
            get
            {
                return this.model.AllowCheck;
            }

            set
            {
                this.model.AllowCheck = value;
                // The commands' guards read this value, so turning it off disables Add, Edit and
                // Delete.
                this.OnPropertyChanged("AllowCheck");
            }
        }

        /// <summary>
        /// Gets or sets the DNS server list.
        /// </summary>
        public ObservableCollection<string> DNSList
        {
            get
            {
                return this.model.DNSList;
            }

            set
            {
                this.model.DNSList = value;
                this.OnPropertyChanged("DNSList"); // notifys UI that DNSList has been changed and it might effect UI. Binding updates.
            }
        }

        /// <summary>
        /// Gets or sets the selected DNS
        /// </summary>
        public string SelectedDNS
        {
            get
            {
                return this.selectedDNS;
            }

            set
            {
                // The selection is held only in this view model and is reset to null by Delete.
                this.selectedDNS = value;
                this.OnPropertyChanged("SelectedDNS");
            }
        }
    }
}
