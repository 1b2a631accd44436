/*
 * Code-behind for a window whose content and behavior are declared in its XAML; the constructor
 * only loads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProfileEditorDLL.Views {
    /// <summary>
    /// Interaction logic for PluginEditorWrapperView.xaml
    /// </summary>
    public partial class PluginEditorWrapperView : Window {
        public PluginEditorWrapperView() {
            InitializeComponent();
        }

    }
}
