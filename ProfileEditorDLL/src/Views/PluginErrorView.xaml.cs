using System.Windows;
using System.Windows.Controls;

namespace ProfileEditorDLL.Views {
    /// <summary>
    /// Interaction logic for PluginErrorView.xaml
    /// </summary>
    public partial class PluginErrorView : UserControl {
        public PluginErrorView() {
            // Loads the XAML; the ErrorText block exists only after this call.
            InitializeComponent();
        }
    }
}
