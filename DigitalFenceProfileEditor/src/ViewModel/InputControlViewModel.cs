namespace DigitalFenceProfileEditor.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using DigitalFenceProfileEditor.Model;

    /// <summary>
    /// Base input control view model
    /// </summary>
    public abstract class InputControlViewModel : ViewModelBase
    {
        /// <summary> The input string</summary>
        protected string input;

        /// <summary> The input string header</summary>
        protected string inputHeader;

        /// <summary> is an edit operation flag</summary>
        protected bool isEditMode;

        /// <summary> The candidate for edit</summary>
        protected string candidateForEdit;

        /// <summary> The input list</summary>
        protected ObservableCollection<string> inputList;

        /// <summary> The window hosting the input control</summary>
        internal Window Window;

        #region events

        /// <summary>
        /// Gets OK button command
        /// </summary>
        public ICommand OKCommandButton
        {
            get
            {
                return new Intel.SCSUICommons.Commands.RelayCommand(
                    x =>
                    {
                        // If the value is already in the list, nothing is inserted, so duplicates
                        // cannot arise; an edit that leaves the value unchanged keeps the list as
                        // it was.
                        if (!this.InputList.Contains(this.Input)) // in case it has been edited
                        {
                            // New entries go to the top of the list; in edit mode the position of
                            // the original entry is used instead.
                            int insertPosition = 0;
                            if (this.isEditMode)
                            { // remove original and insert edited at the same position
                                // The index is taken before Remove, so the edited value lands in
                                // the original slot, e.g. editing item 2 of 4 puts the new value
                                // back at index 2.
                                insertPosition = this.InputList.IndexOf(this.CandidateForEdit);
                                this.InputList.Remove(this.CandidateForEdit);
                            }
                            
                            this.InputList.Insert(insertPosition, this.Input);
                        }

                        this.Input = null;
                        // The change flag is set even when the value was a duplicate and nothing
                        // was inserted.
                        DigitalFencePluginModel.IsProfileChanged = true;

                        if (this.Window != null)
                        {
                            // Window is null when the control is used outside a dialog; it is then
                            // left open.
                            this.Window.Close();
                        }
                    },
                        c => this.IsValidInput());
            }
        }

        /// <summary>
        /// Gets cancel button event command
        /// </summary>
        public ICommand CancelCommandButton
        {
            get
            {
                return new Intel.SCSUICommons.Commands.RelayCommand(
                    x =>
                    {
                        // Cancel leaves the list untouched and does not set the change flag.
                        this.Input = null;
                        if (this.Window != null)
                        {
                            this.Window.Close();
                        }
                    });
            }
        }
        #endregion

        /// <summary>
        /// Checks if the input is valid
        /// </summary>
        /// <returns>returns valid if the input is valid</returns>
        public abstract bool IsValidInput();

        /// <summary>
        /// Gets or sets the input
        /// </summary>
        public string Input
        {
            get
            {
                return this.input;
            }

            set
            {
                this.input = value;
                this.OnPropertyChanged("Input");
            }
        }

        /// <summary>
        /// Gets or sets the candidate for edit
        /// </summary>
        public string CandidateForEdit
        {
            get
            {
                return this.candidateForEdit;
            }

            set
            {
                // Edit mode turns on only for a non-blank candidate and is never turned off again,
                // so a null candidate behaves like an add.
                if (!value.IsNullOrEmptyOrWhiteSpace())
                {
                    this.isEditMode = true;
                }

                // The edit box starts out holding the current value.
                this.Input = value;
                this.candidateForEdit = value;
            }
        }

        /// <summary>
        /// Gets input string header
        /// </summary>
        public virtual string InputHeader
        {
            get
            {
                return this.inputHeader;
            }
        }

        /// <summary>
        /// Gets or sets the input list
        /// </summary>
        public ObservableCollection<string> InputList
        {
            get
            {
                return this.inputList;
            }

            set
            {
                this.inputList = value;
                this.OnPropertyChanged("InputList");
            }
        }
    }
}
