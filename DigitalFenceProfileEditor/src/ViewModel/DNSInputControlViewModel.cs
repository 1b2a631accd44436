namespace DigitalFenceProfileEditor.ViewModel
{
    using System.Windows;
    using DigitalFenceProfileEditor.Model;
    using DigitalFenceProfileEditor.Properties;

    /// <summary>
    /// DNS input control view model
    /// </summary>
    public class DNSInputControlViewModel : InputControlViewModel
    {
        /// <summary>
        /// Gets input string header
        /// </summary>
        public override string InputHeader
        {
            get
            {
                return Resources.DNSInputHeader;
            }
        }

        /// <summary>
        /// Checks if the input DNS address is valid
        /// </summary>
        /// <returns>returns valid if the input is valid</returns>
        public override bool IsValidInput()
        {   
            // Only IPv4 addresses pass; IPv6 DNS servers cannot be entered.
            return Utils.IsValidIPv4(this.input);
        }
    }
}
