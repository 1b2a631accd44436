namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for IPSubnetsControlView.xaml
    /// </summary>
    public partial class IPSubnetsControlView : System.Windows.Controls.UserControl
    {
        public IPSubnetsControlView()
        {
            this.InitializeComponent();
        }
    }
}
