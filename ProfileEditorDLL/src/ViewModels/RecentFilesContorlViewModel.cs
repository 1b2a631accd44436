/*
 * View model for the recent-files list. It holds the entries shown and turns an open request from
 * the view into the OnOpenProfile event, which carries the chosen file path to whoever subscribed.
 */
using System;
using System.Collections.ObjectModel;
using Intel.SCSUICommons.Commands;
using System.Windows.Input;

namespace ProfileEditorDLL.ViewModels {
    public class RecentFilesContorlViewModel : ViewModelBase {

        public event Action<string> OnOpenProfile;

        public void OpenNewProfile(string filePath) {
            if (OnOpenProfile != null) OnOpenProfile(filePath);
        }

        private ObservableCollection<RecentFileViewModel> recentFiles;
        public ObservableCollection<RecentFileViewModel> RecentFiles {
            get { return recentFiles; }
            set { recentFiles = value; OnPropertyChanged("RecentFiles"); }
        }

        public RecentFilesContorlViewModel() {
            RecentFiles = new ObservableCollection<RecentFileViewModel>();
        }

        /// <summary>
        /// Copies the given entries into a new observable collection, so later changes to the
        /// passed collection are not seen by the view.
        /// </summary>
        public RecentFilesContorlViewModel(Collection<RecentFileViewModel> recentFiles) {
            RecentFiles = new ObservableCollection<RecentFileViewModel>();
            foreach (RecentFileViewModel rFile in recentFiles)
                RecentFiles.Add(rFile);
        }

        public ICommand OpenProfileCommand {
            get {
                return new RelayCommand(x => {
                    // The command parameter must be a string path or null; any other type throws
                    // on the cast.
                    OpenNewProfile((string)x);
                });
            }
        }


    }
}
