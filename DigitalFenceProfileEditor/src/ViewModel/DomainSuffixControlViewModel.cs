/*
 * Backs the domain suffix list editor by exposing a DomainSuffix object's SuffixList and
 * AllowCheck to bindings, plus labels taken from the resources. Add and Edit show a modal window
 * hosting a SuffixInputControlViewModel that shares the model's list, so that view model's OK
 * command makes the change and this class only refreshes the collection once the dialog closes.
 * Delete works on SelectedSuffix directly. All three commands require AllowCheck to be true; Edit
 * and Delete also require the selected suffix to be present in the list.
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
    /// DomainSuffixControl Model
    /// </summary>
    public class DomainSuffixControlViewModel : ViewModelBase
    {
        /// <summary> The domain suffix model</summary>
        private DomainSuffix model;

        /// <summary> The selected suffix</summary>
        private string selectedSuffix;

        /// <summary>
        /// Gets SuffixName, to use in UI
        /// </summary>
        public string SuffixName
        {
            get
            {
                return Resources.SuffixName;
            }
        }

        /// <summary>
        /// Gets AllowCheck, to use in UI
        /// </summary>
        public string AllowCheckDomainSufixName
        {
            get
            {
                return Resources.AllowCheckDomainSufixName;
            }
        }

        /// <summary>
        /// Gets title of suffix collection control
        /// </summary>
        public string SuffixTitle
        {
            get
            { // display only without the last : character
                // Only trailing colons are cut, so a resource value such as "Suffix:" shows as
                // "Suffix" in the collection title.
                return Resources.SuffixName.TrimEnd(new char[] { ':' });
            }
        }

        /// <summary>
        /// Gets add button command
        /// </summary>
        public ICommand AddButtonCommand
        {
            get
            {
                // Each read returns a fresh RelayCommand whose execute delegate opens the dialog
                // and whose guard reads AllowCheck.
                return new Intel.SCSUICommons.Commands.RelayCommand(
                    x =>
                    {
                        // InputList is the model's own collection; a suffix passing the input
                        // check (non-blank, and not classified Unknown by Uri.CheckHostName) is
                        // inserted at index 0 when OK is pressed, and a string already present is
                        // not added again.
                        SuffixInputControlViewModel suffixControlViewModel = new SuffixInputControlViewModel()
                        {
                            InputList = this.SuffixList
                        };
                        
                        CollectionWindowView window = new CollectionWindowView()
                        {
                            DataContext = new CollectionWindowViewModel
                            {
                                CurrentControl = new InputControlVew()
                                    {
                                        DataContext = suffixControlViewModel 
                                    },
                                    WindowTitle = Resources.DomainProperties,
                                    Width = 300.0,
                                    Height = 200.0
                            }    
                        };

                        // Handing over the window lets OK and Cancel close it; ShowDialog returns
                        // only after that.
                        suffixControlViewModel.Window = window;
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
                        // CandidateForEdit already copies the selected value into Input and turns
                        // on edit mode when it is non-blank; the following Input assignment sets
                        // the same value again.
                        SuffixInputControlViewModel suffixControlViewModel = new SuffixInputControlViewModel()
                        {
                            InputList = this.SuffixList,
                            CandidateForEdit = this.SelectedSuffix,
                            Input = this.SelectedSuffix
                        };

                        CollectionWindowView window = new CollectionWindowView()
                        {
                            DataContext = new CollectionWindowViewModel
                            {
                                CurrentControl = new InputControlVew()
                                {
                                    DataContext = suffixControlViewModel
                                },
                                WindowTitle = Resources.DomainProperties,
                                Width = 300.0,
                                Height = 200.0
                            }
                        };

                        suffixControlViewModel.Window = window;

                        window.ShowDialog();
                        
                        // The list is snapshotted, cleared and refilled in the same order, which
                        // raises a Reset followed by an Add for each item so bound lists redraw an
                        // entry replaced in place; this also runs after Cancel.
                        ObservableCollection<string> newCollection = new ObservableCollection<string>(this.SuffixList);
                        this.SuffixList.Clear();
                        foreach (string suffix in newCollection)
                        {
                            this.SuffixList.Add(suffix);
                        }
                    },
                            c => this.AllowCheck && this.SuffixList.Contains(this.SelectedSuffix));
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
                        // Remove is reached only when the selection is an item of the list, and it
                        // deletes just the first equal entry.
                        if (this.SuffixList.Contains(this.SelectedSuffix))
                        {
                            this.SuffixList.Remove(this.SelectedSuffix);
                            this.SelectedSuffix = null;
                            // The changed flag is static on DigitalFencePluginModel and is set
                            // only when an entry was actually removed.
                            DigitalFencePluginModel.IsProfileChanged = true;
                        }

                    },
                        c => this.AllowCheck && this.SuffixList.Contains(this.SelectedSuffix));
            }
        }

        /// <summary>
        /// Sets the model.
        /// </summary>
        public DomainSuffix Model
        {
            set
            {
                // Must be assigned before SuffixList or AllowCheck is read, since both dereference
                // this field; there is no getter.
                this.model = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the domain suffix list.
        /// </summary>
        public ObservableCollection<string> SuffixList
        {
            get
            {
                return this.model.SuffixList;
            }

            set
            {
                this.model.SuffixList = value;
                this.OnPropertyChanged("SuffixList"); // notifys UI that SuffixList has been changed and it might effect UI. Binding updates.
            }
        }

        /// <summary>
        /// Gets or sets whether to allow domain suffix checking
        /// </summary>
        public bool AllowCheck
        {
            get
            {
                return this.model.AllowCheck;
            }

            set
            {
                // Setting the flag to false also disables Add, Edit and Delete through their
                // guards.
                this.model.AllowCheck = value;
                this.OnPropertyChanged("AllowCheck");
            }
        }

        /// <summary>
        /// Gets or sets the selected suffix
        /// </summary>
        public string SelectedSuffix
        {
            get
            {
                return this.selectedSuffix;
            }

            set
            {
                // The selection lives only in this view model and is reset to null by Delete.
                this.selectedSuffix = value;
                this.OnPropertyChanged("SelectedSuffix");
            }
        }
    }
}
