/*
 * Read-only view model carrying a title and an information text, both fixed by the constructor.
 */
namespace ProfileEditorDLL.ViewModels {
    public class PluginInfoViewModel : ViewModelBase {

        public string FileContent { get; private set; }

        public string Title { get; private set; }

        public PluginInfoViewModel(string info, string title) {
            FileContent = info;
            Title = title;
        }
    }
}
