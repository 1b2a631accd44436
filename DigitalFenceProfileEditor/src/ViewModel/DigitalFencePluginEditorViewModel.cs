namespace DigitalFenceProfileEditor.ViewModel
{
    using System.Linq;
    using DigitalFenceProfileEditor.Helper.Converters;
    using DigitalFenceProfileEditor.Model;
    using DigitalFenceProfileEditor.View;
    using Intel.SCSUICommons.Controls;

    /// <summary>
    /// Digital fence editor view model
    /// </summary>
    public class DigitalFencePluginEditorViewModel : ViewModelBase
    {
        /// <summary> The digital fence profile model</summary>
        private DigitalFencePluginModel model;

        /// <summary> The allowed authentication algorithm selection control</summary>
        private ListSelectionView allowedAuthenticationAlgorithmsControl;

        /// <summary> The allowed cipehr algorithemControl view</summary>
        private ListSelectionView allowedCipehrAlgorithemControl;

        /// <summary> The work wireless network conrol</summary>
        private WorkWirelessNetworkConrolView workWirelessNetworkConrol;

        /// <summary> The DNS servers control view</summary>
        private DNSServersControlView dnsServerControl;

        /// <summary> The domain suffix control view</summary>
        private DomainSuffixControlView domainSuffixControl;

        /// <summary> The IP subnet control view</summary>
        private IPSubnetsControlView ipSubnetControl;

        /// <summary> The SSID black list control view</summary>
        private SSIDBlackListControlView ssidBlackListControl;

        /// <summary>
        /// Gets constant label width for binding isues
        /// </summary>
        public double LableWidth
        {
            get
            {
                // Fixed width returned as a property so XAML can bind to it.
                return 180.0;
            }
        }

        #region Events

        /// <summary>
        /// Gets the authentication algorithms control.
        /// </summary>
        public ListSelectionView AllowedAuthenticationAlgorithmsControl
        {
            get
            {
                return this.allowedAuthenticationAlgorithmsControl;
            }
        }

        /// <summary>
        /// Gets the allowed cipehr algorithms control.
        /// </summary>
        public ListSelectionView AllowedCipehrAlgorithmsControl
        {
            get
            {
                return this.allowedCipehrAlgorithemControl;
            }
        }

        /// <summary>
        /// Gets the work wireless network conrol.
        /// </summary>
        public WorkWirelessNetworkConrolView WorkWirelessNetworkConrol
        {
            get
            {
                return this.workWirelessNetworkConrol;
            }
        }

        /// <summary>
        /// Gets the DNS servers control view.
        /// </summary>
        public DNSServersControlView DNSServerControl
        {
            get
            {
                return this.dnsServerControl;
            }
        }

        /// <summary>
        /// Gets the domain suffix control.
        /// </summary>
        public DomainSuffixControlView DomainSuffixControl
        {
            get
            {
                return this.domainSuffixControl;
            }
        }

        /// <summary>
        /// Gets the IP subnet control view.
        /// </summary>
        public IPSubnetsControlView IPSubnetControl
        {
            get
            {
                return this.ipSubnetControl;
            }
        }

        /// <summary>
        /// Gets the SSID black list control view.
        /// </summary>
        public SSIDBlackListControlView SSIDBlackListControl
        {
            get
            {
                return this.ssidBlackListControl;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether Work Zone Detection is enabled.
        /// </summary>
        public bool WorkZoneDetectionEnabled
        {
            // Every boolean getter in this class returns false when any link in the profile chain
            // throws, so the UI can bind before a profile is loaded.
            get
            {
                try
                {
                    return this.model.Profile.Management.ManagedElement.Profile.Network.WorkZoneDetectionEnabled;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                // Setters have no guard, so they throw if the profile chain is incomplete.
                this.model.Profile.Management.ManagedElement.Profile.Network.WorkZoneDetectionEnabled = value;
                this.OnPropertyChanged("WorkZoneDetectionEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Home Zone Detection is enabled.
        /// </summary>
        public bool HomeZoneDetectionEnabled
        {
            get
            {
                try
                {
                    return this.model.Profile.Management.ManagedElement.Profile.Network.HomeZoneDetectionEnabled;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                this.model.Profile.Management.ManagedElement.Profile.Network.HomeZoneDetectionEnabled = value;
                this.OnPropertyChanged("HomeZoneDetectionEnabled");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow only secure networks].
        /// </summary>
        public bool AllowOnlySecureNetworks
        {
            get
            {
                try
                {
                    return this.model.Profile.Management.ManagedElement.Profile.Network.AllowOnlySecureNetworks;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                // Turning the option off shows a warning first, but the value is still applied;
                // the user cannot cancel it here.
                if (!value)
                {
                    MessageBoxView.Warn(Properties.Resources.Title, Properties.Resources.AllowOnlySecureNetworksDisableAllert, false);
                }

                this.model.Profile.Management.ManagedElement.Profile.Network.AllowOnlySecureNetworks = value;
                this.OnPropertyChanged("AllowOnlySecureNetworks");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow wired network].
        /// </summary>
        public bool AllowWiredNetwork
        {
            get
            {
                try
                {
                    return this.model.Profile.Management.ManagedElement.Profile.Network.AllowWiredNetwork;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                this.model.Profile.Management.ManagedElement.Profile.Network.AllowWiredNetwork = value;
                this.OnPropertyChanged("AllowWiredNetwork");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [check domain controller].
        /// </summary>
        public bool CheckDomainController
        {
            get
            {
                try
                {
                    return this.model.Profile.Management.ManagedElement.Profile.Network.CheckDomainController;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                this.model.Profile.Management.ManagedElement.Profile.Network.CheckDomainController = value;
                this.OnPropertyChanged("CheckDomainController");
            }
        }

        /// <summary>
        /// Gets or sets the libraries path.
        /// </summary>
        public string LibrariesPath
        {
            get
            {
                // The model keeps a list, but the editor exposes only its first entry.
                if (this.model.Profile.Management.ManagedElement.Profile.CustomAction.LibrariesPath.Count > 0)
                {
                    return this.model.Profile.Management.ManagedElement.Profile.CustomAction.LibrariesPath.First();
                }

                return string.Empty;
            }

            set
            {
                // Any existing entries are cleared on set, so after a set the list holds at most
                // one path.
                if (this.model.Profile.Management.ManagedElement.Profile.CustomAction.LibrariesPath.Count > 0)
                {
                    this.model.Profile.Management.ManagedElement.Profile.CustomAction.LibrariesPath.Clear();
                }

                // An empty or whitespace-only value leaves the list empty rather than storing a
                // blank path.
                if (!value.IsNullOrEmptyOrWhiteSpace())
                {
                    this.model.Profile.Management.ManagedElement.Profile.CustomAction.LibrariesPath.Add(value);
                }
                
                this.OnPropertyChanged("LibrariesPath");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether periodic wake is enabled.
        /// </summary>
        public bool PeriodicWakeEnabled
        {
            get
            {
                try
                {
                    return this.model.Profile.Management.ManagedElement.Profile.Time.PeriodicWakeEnabled;
                }
                catch
                {
                    return false;
                }
            }

            set
            {
                this.model.Profile.Management.ManagedElement.Profile.Time.PeriodicWakeEnabled = value;
                this.OnPropertyChanged("PeriodicWakeEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the S3 sleep duration in minutes.
        /// </summary>
        public int S3SleepDurationMinutes
        {
            get
            {
                try
                {
                    // Stored in seconds and shown in whole minutes; integer division drops the
                    // remainder, e.g. 930 s shows as 15 minutes.
                    return this.model.Profile.Management.ManagedElement.Profile.Time.S3SleepDurationSeconds / 60;
                }
                catch
                {
                    // 15 minutes is the fallback returned when the chain cannot be read.
                    return 15;
                }
            }

            set
            {
                // Multiplied back to seconds, e.g. 15 minutes is stored as 900 seconds.
                this.model.Profile.Management.ManagedElement.Profile.Time.S3SleepDurationSeconds = value * 60;
                this.OnPropertyChanged("S3SleepDurationMinutes");
            }
        }

        /// <summary>
        /// Gets the maximum sleep duration in minutes
        /// </summary>
        public int MaxSleepDurationMinutes
        {
            get
            {
                // Upper bound, in minutes, for the sleep-duration control.
                return 60;
            }
        }

        /// <summary>
        /// Gets the minimum sleep duration in minutes
        /// </summary>
        public int MinSleepDurationMinutes
        {
            get
            {
                // Lower bound, in minutes, for the sleep-duration control.
                return 5;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalFencePluginEditorViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public DigitalFencePluginEditorViewModel(DigitalFencePluginModel model)
        {
            this.model = model;
            // The controls are built once, from the profile objects present at construction time;
            // if the model's profile is replaced later, they keep editing the old objects.
            this.Init();
        }

        /// <summary>
        /// Initilites this instance.
        /// </summary>
        public void Init()
        {
            // The algorithm list is handed over by reference, so changes made in the control write
            // straight into the profile.
            this.allowedAuthenticationAlgorithmsControl = new ListSelectionView()
            {
                DataContext = new ListSelectionViewModel()
                {
                    IntStringDictionary = AuthenticationValueToNameConverter.AuthenticationAlgorithmsDictionary,
                    SourceHeader = Properties.Resources.SourceAuthenticationAlgorithm,
                    TargetHeader = Properties.Resources.TargetAuthenticationAlgorithm,
                    ControlDescription = Properties.Resources.AuthenticationAlgorithmDescription,
                    AlgorithmsList = this.model.Profile.Management.ManagedElement.Profile.Network.AllowedAuthenticationAlgorithms
                }
            };

            this.allowedCipehrAlgorithemControl = new ListSelectionView()
            {
                DataContext = new ListSelectionViewModel()
                {
                    IntStringDictionary = EncryptionValueToNameConverter.EncryptionAlgorithmsDictionary,
                    SourceHeader = Properties.Resources.SourceAuthenticationAlgorithm,
                    TargetHeader = Properties.Resources.TargetAuthenticationAlgorithm,
                    ControlDescription = Properties.Resources.CipherAlgorithmDescription,
                    AlgorithmsList = this.model.Profile.Management.ManagedElement.Profile.Network.AllowedCipherAlgorithms
                }
            };
            
            this.workWirelessNetworkConrol = new WorkWirelessNetworkConrolView()
            {
                DataContext = new WorkWirelessNetworkConrolViewModel()
                {
                    WorkWirelessNetwork = this.model.Profile.Management.ManagedElement.Profile.Network.WorkWirelessNetwork
                }
            };

            this.dnsServerControl = new DNSServersControlView
            {
                DataContext = new DNSServersControlViewModel()
                {
                    Model = this.model.Profile.Management.ManagedElement.Profile.Network.DNSServers
                }
            };

            this.domainSuffixControl = new DomainSuffixControlView()
            {
                DataContext = new DomainSuffixControlViewModel()
                {
                    Model = this.model.Profile.Management.ManagedElement.Profile.Network.DomainSuffix
                }
            };

            this.ipSubnetControl = new IPSubnetsControlView()
            {
                DataContext = new IPSubnetsControlViewModel()
                {
                    Model = this.model.Profile.Management.ManagedElement.Profile.Network.IPSubnets
                }
            };
            this.ssidBlackListControl = new SSIDBlackListControlView()
            {
                DataContext = new SSIDBlackListControlViewModel(this.model.Profile.Management.ManagedElement.Profile.Network)
            };
        }
    }
}
