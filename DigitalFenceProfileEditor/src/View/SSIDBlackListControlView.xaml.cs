/*
 * Code-behind for the SSID blacklist control view; its constructor only loads the layout defined
 * in its XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for SSIDBlackListControlView.xaml
    /// </summary>
    public partial class SSIDBlackListControlView : System.Windows.Controls.UserControl
    {
        public SSIDBlackListControlView()
        {
            this.InitializeComponent();
        }
    }
}
