namespace DigitalFenceProfileEditor.ViewModel
{
    using DigitalFenceProfileEditor.Model;
    using DigitalFenceProfileEditor.Properties;

    /// <summary>
    /// Digital Fence Plugin summary view model
    /// </summary>
    public class DigitalFencePluginSummaryViewModel : ViewModelBase
    {
        /// <summary> The Digital Fence plugin Model</summary>
        private DigitalFencePluginModel model;

        /// <summary>
        /// Sets the model.
        /// </summary>
        public DigitalFencePluginModel Model
        {
            set
            {
                // No getter, and no change notification is raised; summaries read the model each
                // time they are bound.
                this.model = value;
            }
        }    
        
        /// <summary>
        /// Gets the home zone summary.
        /// </summary>
        public string HomeZoneSummary
        {
            get
            {
                // Each summary string is rebuilt from the current model on every read.
                return this.model.Profile.Management.ManagedElement.Profile.Network.GetHomeZoneDetectionSummary();
            }
        }

        /// <summary>
        /// Gets the SSID blacklist summary.
        /// </summary>
        public string SSIDBlacklistSummary
        {
            get
            {
                // A null, empty or whitespace-only list shows the NA text.
                if (this.model.Profile.Management.ManagedElement.Profile.Network.SSIDBlacklist.IsNullOrEmptyOrWhiteSpace())
                {
                    return Resources.NA;
                }

                // Entries are stored separated by "|"; spaces are added only for display, e.g.
                // "a|b" shows as "a | b".
                return this.model.Profile.Management.ManagedElement.Profile.Network.SSIDBlacklist.Replace("|", " | ");
            }
        }

        /// <summary>
        /// Gets the work zone suumary.
        /// </summary>
        public string WorkZoneSuumary
        {
            get
            {
                return this.model.Profile.Management.ManagedElement.Profile.Network.GetWorkZoneDetectionSummary();
            }
        }

        /// <summary>
        /// Gets the custom action summary.
        /// </summary>
        public string CustomActionSummary
        {
            get
            {
                return this.model.Profile.Management.ManagedElement.Profile.CustomAction.GetSummary();
            }
        }       

        /// <summary>
        /// Gets the timing summary.
        /// </summary>
        public string TimeSummary
        {
            get
            {
                return this.model.Profile.Management.ManagedElement.Profile.Time.GetSummary();
            }
        }
    }
}
