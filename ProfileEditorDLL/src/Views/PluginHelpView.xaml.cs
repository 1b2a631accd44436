/*
 * Code-behind for the help window; the constructor loads its XAML, and nothing else is added here.
 */
using System.Windows;
using System.Windows.Controls;
using ProfileEditorDLL.ViewModels;

namespace ProfileEditorDLL.Views {
    /// <summary>
    /// Interaction logic for PluginHelpView.xaml
    /// </summary>
    public partial class PluginHelpView : Window {

        public PluginHelpView() {
            InitializeComponent();
        }
    }
}
