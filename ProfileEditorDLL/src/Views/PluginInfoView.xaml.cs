/*
 * Code-behind for the plugin information window; the constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using ProfileEditorDLL.ViewModels;

namespace ProfileEditorDLL.Views {
    /// <summary>
    /// Interaction logic for PluginInfoView.xaml
    /// </summary>
    public partial class PluginInfoView : Window {
        public PluginInfoView() {
            InitializeComponent();
        }
    }
}
