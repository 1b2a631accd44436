/*
 * Code-behind for the recent-files control, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ProfileEditorDLL.ViewModels;

namespace ProfileEditorDLL.Views {
    public partial class RecentFileControlView : UserControl {
        public RecentFileControlView() {
            InitializeComponent();
        }
    }
}
