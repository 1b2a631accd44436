/*
 * Code-behind for the work wireless network control view; its constructor only loads the layout
 * defined in XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for WorkWirelessNetworkConrolView.xaml
    /// </summary>
    public partial class WorkWirelessNetworkConrolView : System.Windows.Controls.UserControl
    {
        public WorkWirelessNetworkConrolView()
        {
            this.InitializeComponent();
        }
    }
}
