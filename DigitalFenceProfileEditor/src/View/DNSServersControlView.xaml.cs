/*
 * Code-behind for the DNS servers control view; its constructor only loads the layout defined in
 * XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for DNSServersControlView.xaml
    /// </summary>
    public partial class DNSServersControlView : System.Windows.Controls.UserControl
    {
        public DNSServersControlView()
        {
            this.InitializeComponent();
        }
    }
}
