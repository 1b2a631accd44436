using System.Windows;
using System.Windows.Controls;

namespace ProfileEditorDLL.Views {
    /// <summary>
    /// Interaction logic for PluginEditorView.xaml
    /// </summary>
    public partial class PluginEditorView : UserControl {
        public PluginEditorView() {
            // Loads the XAML; the ProfileName grid exists only after this call.
            InitializeComponent();
        }
    }
}
