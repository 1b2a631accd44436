/*
 * Shows an error for a plugin solution that could not be used and lets the user delete it. The
 * delete command asks for confirmation, giving only the file name; on Yes it removes the plugins
 * at the stored full path and raises a list refresh.
 */
using System;
using Intel.SCSUICommons.Commands;
using System.Windows.Input;
using ProfileEditorDLL.Properties;
using Intel.SCSUICommons.Controls;
using ProfileEditorDLL.Models;
using System.IO;
using System.Windows;

namespace ProfileEditorDLL.ViewModels
{
    public class PluginErrorViewModel : ViewModelBase
    {
        /// <summary>
        /// Path of bad plugin solution
        /// </summary>
        private string solutionPath;

        /// <summary>
        /// Error message and text to show
        /// </summary>
        public string ErrorMessage { get; private set; }

        public PluginErrorViewModel(string message, string path)
        {
            ErrorMessage = message;
            solutionPath = path;
            OnPropertyChanged("ErrorMessage");
        }

        public ICommand DeletePluginCommand
        {
            get
            {
                return new RelayCommand(x =>
                    {
                        MessageBoxView.Ask(Resources.MessageBoxTitle, String.Format(Resources.AreYouSureDelete, Path.GetFileName(this.solutionPath)), res =>
                            {
                                // A null answer (dialog dismissed) is treated as No.
                                if (res ?? false)
                                {
                                    // Uses the full stored path, not the file name shown in the
                                    // question.
                                    Plugins.RemovePlugins(this.solutionPath);

                                    // Notify views to reload plugins
                                    ViewModelEventAggregator.RefreshList();
                                }
                            }, 
                            false);
                    });
            }
        }
    }
}
