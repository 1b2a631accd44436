/*
 * Code-behind for the plugin summary view, derived from ProfileEditorCommons.PluginView; its
 * constructor only loads the layout defined in XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for DigitalFencePluginSummaryView.xaml
    /// </summary>
    public partial class DigitalFencePluginSummaryView : ProfileEditorCommons.PluginView
    {
        public DigitalFencePluginSummaryView()
        {
            this.InitializeComponent();
        }
    }
}
