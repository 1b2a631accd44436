/*
 * Drives a two-list picker that moves display names between an available list (Source) and a
 * chosen list (Target), keeping AlgorithmsList, a collection of integer keys, in step with Target.
 * IntStringDictionary maps keys to names and must be set before AlgorithmsList, because assigning
 * AlgorithmsList calls Init. Init rebuilds both lists and a reverse name-to-key map from these two
 * values. The Add and Remove commands then move the selected name across, add or remove its key in
 * AlgorithmsList and mark the profile as changed.
 */
using Intel.SCSUICommons.Commands;
using DigitalFenceProfileEditor.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DigitalFenceProfileEditor.ViewModel
{
    public class ListSelectionViewModel : ViewModelBase
    {
        private Dictionary<int, string> intStringDictionary;
        /// <summary>
        /// Reverse of IntStringDictionary, rebuilt by Init; Dictionary.Add throws if two keys share
        /// the same name.
        /// </summary>
        private Dictionary<string, int> stringIntDictionary;
        /// <summary>
        /// Held by reference, so Add and Remove change the caller's collection directly rather than
        /// a copy.
        /// </summary>
        private ObservableCollection<int> algorithmsList;

        private string sourceItemSelected;
        private string targetItemSelected;
        private string targetHeader;
        private string sourceHeader;
        private string controlDescription;

        private ObservableCollection<string> source;
        private ObservableCollection<string> target;

        public double ListWidth { get { return 140; } }
        public double MinHight { get; private set; }
        public string ControlDescription
        {
            get { return this.controlDescription; }
            set { this.controlDescription = value; this.OnPropertyChanged("ControlDescription"); }
        }

        public ICommand AddButtonCommand
        {
            get
            {
                return new RelayCommand(x => 
                {
                    if (!string.IsNullOrEmpty(this.SourceItemSelected))
                    {
                        // Target gains the name, the reverse map turns it back into its key, which
                        // is appended to AlgorithmsList, and only then does the name leave Source.
                        Target.Add(SourceItemSelected);
                        AlgorithmsList.Add(stringIntDictionary[this.SourceItemSelected]);
                        Source.Remove(SourceItemSelected);
                        this.SourceItemSelected = null;
                        DigitalFencePluginModel.IsProfileChanged = true;
                    }
                },
                c => !string.IsNullOrEmpty(this.SourceItemSelected));
            }
        }

        public ICommand RemoveButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    if (!string.IsNullOrEmpty(this.TargetItemSelected))
                    {
                        Source.Add(TargetItemSelected);
                        // Collection Remove drops only the first matching key; the name goes back
                        // to the end of Source, not to its earlier position.
                        AlgorithmsList.Remove(stringIntDictionary[this.TargetItemSelected]);
                        Target.Remove(TargetItemSelected);
                        this.TargetItemSelected = null;
                        DigitalFencePluginModel.IsProfileChanged = true;
                    }
                },
                c => !string.IsNullOrEmpty(this.TargetItemSelected));
            }
        }
        public Dictionary<int, string> IntStringDictionary { get { return this.intStringDictionary; } set { this.intStringDictionary = value; } }
        public string SourceItemSelected { get { return this.sourceItemSelected; } set { this.sourceItemSelected = value; this.OnPropertyChanged("SourceItemSelected"); } }
        public string TargetItemSelected { get { return this.targetItemSelected; } set { this.targetItemSelected = value; this.OnPropertyChanged("TargetItemSelected"); } }
        public string TargetHeader { get { return this.targetHeader; } set { this.targetHeader = value; this.OnPropertyChanged("TargetHeader"); } }
        public string SourceHeader { get { return this.sourceHeader; } set { this.sourceHeader = value; this.OnPropertyChanged("SourceHeader"); } }
        public ObservableCollection<string> Source { get { return this.source; } private set { this.source = value; this.OnPropertyChanged("Source"); } }
        public ObservableCollection<string> Target { get { return this.target; } private set { this.target = value; this.OnPropertyChanged("Target"); } }
        public ObservableCollection<int> AlgorithmsList
        {
            get { return algorithmsList; }
            set 
            {
                this.algorithmsList = value;
                // Every assignment runs Init, which discards both name lists and any pending
                // selection and rebuilds them from the new keys.
                Init();
                this.OnPropertyChanged("AlgorithmsList");
            }
        }

        public void Init()
        {
            Target = new ObservableCollection<string>();
            Source = new ObservableCollection<string>();
            this.stringIntDictionary = new Dictionary<string, int>();

            // Every name starts in Source, in the dictionary's enumeration order, before the
            // chosen ones are moved out.
            foreach (var currentItem in this.IntStringDictionary)
            {
                this.stringIntDictionary.Add(currentItem.Value, currentItem.Key);               
                Source.Add(currentItem.Value);
            }
            foreach (var currentItem in this.AlgorithmsList)
            {
                // Keys without a name in the dictionary are skipped, so they stay in
                // AlgorithmsList but appear in neither list.
                if (IntStringDictionary.ContainsKey(currentItem))
                {
                    Target.Add(IntStringDictionary[currentItem]);
                    Source.Remove(IntStringDictionary[currentItem]);
                }
            }
            // 24 units per row across both lists; for example 3 chosen and 5 available names give
            // 24 * 8 = 192.
            MinHight = 24*(Target.Count + Source.Count);
            // The MinHight setter raises no notification of its own, so the change is announced
            // here.
            OnPropertyChanged("MinHight");
        }
    }
}
