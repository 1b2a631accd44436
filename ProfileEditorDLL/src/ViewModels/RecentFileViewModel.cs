/*
 * Describes one recently used profile for display: its name, path, save time and icon. Each
 * property raises a change notification whenever it is set, even to the same value.
 */
using System;
using System.Windows.Media;

namespace ProfileEditorDLL.ViewModels {
    public class RecentFileViewModel : ViewModelBase {

        DateTime lastSaved;
        public DateTime LastSaved {
            get { return lastSaved; }
            // Also notifies LastSavedString, so any binding to that name re-reads it when the save
            // time changes.
            set { lastSaved = value; OnPropertyChanged("LastSaved"); OnPropertyChanged("LastSavedString"); }
        }

        private String _FileName;
        public String FileName {
            get { return _FileName; }
            set { _FileName = value; OnPropertyChanged("FileName"); }
        }

        private String _FilePath;
        public String FilePath {
            get { return _FilePath; }
            set { _FilePath = value; OnPropertyChanged("FilePath"); }
        }

        private ImageSource _SolutionIcon;
        public ImageSource SolutionIcon {
            get { return _SolutionIcon; }
            set { _SolutionIcon = value; OnPropertyChanged("SolutionIcon"); }
        }
    }
}
