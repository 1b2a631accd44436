namespace DigitalFenceProfileEditor.ViewModel
{
    using System.Windows;
    using DigitalFenceProfileEditor.Model;
    using DigitalFenceProfileEditor.Properties;

    /// <summary>
    /// Suffix input control view model
    /// </summary>
    public class SuffixInputControlViewModel : InputControlViewModel
    {
        /// <summary>
        /// Gets input string header
        /// </summary>
        public override string InputHeader
        {
            get
            {
                return Resources.DomainSuffixInputHeader;
            }
        }

        /// <summary>
        /// Checks if the input suffix is valid
        /// </summary>
        /// <returns>returns valid if the input is valid</returns>
        public override bool IsValidInput()
        {
            // Blank input is rejected before the host-name check runs.
            if (this.input.IsNullOrEmptyOrWhiteSpace())
            {
                return false;
            }

            // Any form that Uri.CheckHostName does not report as Unknown passes: DNS names, IPv4
            // and IPv6 addresses alike.
            return System.Uri.CheckHostName(this.input) != System.UriHostNameType.Unknown;           
        }
    }
}
