namespace DigitalFenceProfileEditor.ViewModel
{
    using Properties;

    /// <summary>
    /// SSID Black List contorl input view model
    /// </summary>
    public class SSIDBlackListControlInputViewModel : InputControlViewModel
    {
        /// <summary> Maximum SSID length</summary>
        internal const int MaxSSIDLength = 32;

        /// <summary>
        /// Gets input string header
        /// </summary>
        public override string InputHeader
        {
            get
            {
                return Resources.SSIDBlackListInputHeader;
            }
        }

        /// <summary>
        /// Checks if the input SSID is valid
        /// </summary>
        /// <returns>returns valid if the input is valid</returns>
        public override bool IsValidInput()
        {
            // A non-blank SSID of at most 32 characters passes; length is counted in UTF-16
            // characters, not bytes. The list is stored joined by '|', so an SSID holding it is
            // refused.
            return !this.input.IsNullOrEmptyOrWhiteSpace() && this.input.Length <= MaxSSIDLength && !this.input.Contains("|");
        }
    }
}
