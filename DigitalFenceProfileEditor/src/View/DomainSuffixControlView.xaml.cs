/*
 * Code-behind for the domain suffix control view; its constructor only loads the layout defined in
 * XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for DomainSuffixControlView.xaml
    /// </summary>
    public partial class DomainSuffixControlView : System.Windows.Controls.UserControl
    {
        public DomainSuffixControlView()
        {
            this.InitializeComponent();
        }
    }
}
