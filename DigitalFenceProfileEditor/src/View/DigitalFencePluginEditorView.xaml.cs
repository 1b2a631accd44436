/*
 * Code-behind for the plugin editor view, derived from ProfileEditorCommons.PluginView; its
 * constructor only loads the layout defined in XAML.
 */
namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for DigitalFencePluginEditorView.xaml
    /// </summary>
    public partial class DigitalFencePluginEditorView : ProfileEditorCommons.PluginView
    {
        public DigitalFencePluginEditorView()
        {
            this.InitializeComponent();
        }
    }
}
