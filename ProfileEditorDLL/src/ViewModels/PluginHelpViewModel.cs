/*
 * View model for a help window. It holds a title and the page address, and it supplies a command
 * that the window runs on each navigation attempt. That command keeps the browser on the current
 * page and sends other pages elsewhere.
 */
using System;
using Intel.SCSUICommons.Commands;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Diagnostics;

namespace ProfileEditorDLL.ViewModels {
    public class PluginHelpViewModel :  ViewModelBase {
        private Uri _CurrentUri;

        public Uri CurrentUri {
            get { return _CurrentUri; }
            set {
                if (value != _CurrentUri) {
                    _CurrentUri = value;
                    this.OnPropertyChanged("CurrentUri");
                }
            }
        }
        private string _Title;

        public string Title {
            get { return _Title; }
            set {
                if (value != _Title) {
                    _Title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        public ICommand NavigatingCommand {
            get {
                return new RelayCommand(x => {
                    var args = x as NavigatingCancelEventArgs;
                    // Uri's == compares addresses by value, so navigating to the page already set
                    // as CurrentUri is let through; every other address is cancelled.
                    if (args == null || args.Uri == this.CurrentUri) return;
                    args.Cancel = true;
                    var uri = new Uri(args.Uri.AbsoluteUri);
                    // Non-file addresses are opened with the system's default handler; file
                    // addresses are blocked without being opened.
                    if (!uri.IsFile) {
                        Process.Start(args.Uri.AbsoluteUri);
                    }
                });
            }
        }

        public PluginHelpViewModel(Uri link, string title) {
            this.Title = title;
            this.CurrentUri = link;
        }
    }
}
