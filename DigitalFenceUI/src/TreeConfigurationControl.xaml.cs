using System.Windows.Controls;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Interaction logic for TreeConfigurationControl.xaml: the service's configuration as a tree;
    /// its DataContext is a ConfigurationData.
    /// </summary>
    public partial class TreeConfigurationControl : UserControl
    {
        public TreeConfigurationControl()
        {
            InitializeComponent();
        }
    }
}
