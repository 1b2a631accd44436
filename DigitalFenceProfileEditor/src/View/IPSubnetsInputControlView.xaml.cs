/*
 * Code-behind for the IP subnets input control view; its constructor only loads the layout defined
 * in its XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for IPSubnetsInputControlView.xaml
    /// </summary>
    public partial class IPSubnetsInputControlView : System.Windows.Controls.UserControl
    {
        public IPSubnetsInputControlView()
        {
            this.InitializeComponent();
        }
    }
}
