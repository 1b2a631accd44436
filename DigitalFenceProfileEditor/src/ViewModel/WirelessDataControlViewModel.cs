/*
 * Backs the dialog that edits one wireless network entry. The user edits this view model's own
 * copies of the fields. OK is enabled only when ValidWirelessData accepts them, and it then copies
 * them onto the WirelessData held in WD and marks the profile changed. OK and Cancel both reset
 * the fields and close Window. One instance can therefore serve several dialogs, provided the
 * caller sets WD and Window before each one.
 */
using Intel.SCSUICommons.Commands;
using DigitalFenceProfileEditor.Helper.Converters;
using DigitalFenceProfileEditor.Model;
using DigitalFenceProfileEditor.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DigitalFenceProfileEditor.ViewModel
{
    public class WirelessDataControlViewModel : ViewModelBase
    {
        private string ssid;
        private string name;
        private int authenticationAlgorithm;
        private int cipherAlgorithm;
        private bool securityEnabled;
        private List<string> authenticationAlgorithms;
        private List<string> cipherAlgorithms;
        
        /// <summary>
        /// Target that OK writes into; it must be set before OK runs, or the first assignment
        /// throws a NullReferenceException.
        /// </summary>
        internal WirelessData WD { get; set; }
        internal Window Window
        {
            get;
            set;
        }
        public ObservableCollection<WirelessData> WorkWirelessNetwork;
        public string NameOfWirlessData { get { return Resources.NameOfWirlessData; } }
        public string SSIDName { get { return Resources.SSIDName; } }
        public string AuthenticationAlgorethmName { get { return Resources.AuthenticationAlgorethmName; } }
        public string SecurityEnabledName { get { return Resources.SecurityEnabledName; } }
        public string SSIDDescription { get { return Resources.SSIDDescription; } }
        public string CipherAlgorithmDescription { get { return Resources.CipherAlgorithmDescription; } }
        public double LableWidth { get { return 170;  } }
        public List<string> AuthenticationAlgorithms { get { return this.authenticationAlgorithms; } }
        public List<string> CipherAlgorithms { get { return this.cipherAlgorithms; } }


        public ICommand OKButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // Fields are copied only on OK, so Cancel leaves WD exactly as it was.
                    this.WD.AuthenticationAlgorithm = this.AuthenticationAlgorithm;
                    this.WD.CipherAlgorithm = this.CipherAlgorithm;
                    this.WD.Name = this.Name;
                    this.WD.SSID = this.SSID;
                    this.WD.SecurityEnabled = this.SecurityEnabled;
                    DigitalFencePluginModel.IsProfileChanged = true;

                    // Reset follows the copy, so the cleared values never reach WD, and a reused
                    // instance starts from the defaults.
                    this.Reset();
                    if (Window!=null)
                    {
                        Window.Close();
                    }
                },
                c => ValidWirelessData());
            }
        }

        public ICommand CancelButtonCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    this.Reset();
                    if (Window!=null)
                    {
                        Window.Close();
                    }
                });
            }
        }
       
        public string SSID { get { return this.ssid; } set { this.ssid = value; this.OnPropertyChanged("SSID"); } }
        public string Name { get { return this.name; } set { this.name = value; this.OnPropertyChanged("Name"); } }
        public int AuthenticationAlgorithm { get { return this.authenticationAlgorithm; } set { this.authenticationAlgorithm = value; this.OnPropertyChanged("AuthenticationAlgorithm"); } }
        public int CipherAlgorithm { get { return this.cipherAlgorithm; } set { this.cipherAlgorithm = value; this.OnPropertyChanged("CipherAlgorithm"); } }
        public bool SecurityEnabled { get { return this.securityEnabled; } set { this.securityEnabled = value; this.OnPropertyChanged("SecurityEnabled"); } }

        public WirelessDataControlViewModel()
        {
            // Both name lists are snapshots of the converter dictionaries, taken once per instance
            // in their enumeration order.
            this.authenticationAlgorithms = AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary.Values.ToList();
            this.cipherAlgorithms = EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary.Values.ToList();
            Reset();
        }

        private bool ValidWirelessData()
        {
            // The two algorithm codes must be keys of the converters' dictionaries. SSID.Length
            // counts UTF-16 characters, so a 32-character SSID passes and a 33-character one
            // fails.
            if (this.Name.IsNullOrEmptyOrWhiteSpace() || this.SSID.IsNullOrEmptyOrWhiteSpace() || this.SSID.Length>32 || !AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary.ContainsKey(this.AuthenticationAlgorithm) || !EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary.ContainsKey(this.CipherAlgorithm))
            {
                return false;
            }
            return true;
        }

        private void Reset()
        {
            // Defaults used by the constructor and after every OK or Cancel: text cleared, cipher
            // code 0, authentication code 1, security off.
            this.Name = this.SSID = null;
            this.CipherAlgorithm = 0;
            this.AuthenticationAlgorithm = 1;
            this.SecurityEnabled = false;
        }
    }
}
