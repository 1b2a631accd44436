/*
 * Code-behind for the wireless data control view; its constructor only loads the layout defined in
 * XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for WirelessDataControlView.xaml
    /// </summary>
    public partial class WirelessDataControlView : System.Windows.Controls.UserControl
    {
        public WirelessDataControlView()
        {
            this.InitializeComponent();
        }
    }
}
