/*
 * Runs a profile editor for solution plugins. It opens or creates a profile, gets the matching
 * plugin from Plugins, loads the profile XML into it, and builds an edit view and a summary view
 * from that plugin. Saving asks the plugin to validate and return its XML, writes that XML to a
 * file (asking for a path when none is known) and updates the recent-files list. PluginInterface,
 * LastProfilePath and internalDirtyBit are shared by all these paths, and UnsavedDataExist
 * combines the dirty bit with the plugin's own change flag. SaveProfile reaches the UI only
 * through InvokeInDispatcher, and failures end in HandleException, which hides the modal and shows
 * an error box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProfileEditorDLL.Models;
using ProfileEditorCommons;
using System.Windows.Controls;
using System.Xml;
using System.Windows;
using System.Windows.Threading;
using Intel.SCSUICommons.Controls;
using Intel.SCSUICommons.Commands;
using ProfileEditorDLL.Properties;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.IO;
using System.Collections.ObjectModel;

namespace ProfileEditorDLL.ViewModels
{
    public class PluginEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Changed only through the private setter, so every change also raises notifications for
        /// LastProfileName.
        /// </summary>
        string lastProfilePath;
        /// <summary>
        /// Path of last profile.
        /// Could be null in case of new profile
        /// </summary>
        public string LastProfilePath
        {
            get { return lastProfilePath; }
            private set
            {
                lastProfilePath = value;
                // Notify file name as well, as it changed as well
                OnPropertyChanged(new string[] { "LastProfilePath", "LastProfileName" });
            }
        }

        /// <summary>
        /// Name of last profile
        /// </summary>
        public string LastProfileName
        {
            // Derived from the path, e.g. "C:\p\a.xml" gives "a.xml"; with no path the name is
            // null as well.
            get { return LastProfilePath != null? Path.GetFileName(LastProfilePath) : null; }
        }

        /// <summary>
        /// PluginInterface which last loaded
        /// </summary>
        private IPluginEditor_1_0 _PluginInterface;
        /// <summary>
        /// Replaced only by LoadPlugin and cleared by ResetPluginInterface; UnsavedDataExist,
        /// GetProfile and the commands use it without a null check, so they need a prior
        /// CreateProfile or EditProfile.
        /// </summary>
        public IPluginEditor_1_0 PluginInterface
        {
            get { return _PluginInterface; }
            private set { _PluginInterface = value; }
        }

        /// <summary>
        /// Indexes Views, where CreateProfile and EditProfile put the edit view at 0 and the
        /// summary view at 1.
        /// </summary>
        private int _selectedViewIndex = 0; // Plugin view is always first to show

        /// <summary>
        /// The guid picks the plugin for new profiles and the recent-files group on save; Views
        /// stays empty until the first CreateProfile or EditProfile.
        /// </summary>
        public PluginEditorViewModel(Guid guid)
        {
            solutionGuid = guid;
            Views = new ObservableCollection<KeyValuePair<string, PluginView>>();
        }
     
        public ObservableCollection<KeyValuePair<string,PluginView>> Views { get; private set; }

        public int SelectedViewIndex
        {
            get
            {
                return _selectedViewIndex;
            }
            set
            {
                // Assigning the current index does nothing, so no Refresh runs; a new index must
                // exist in Views or the indexer throws.
                if (value != _selectedViewIndex)
                {
                    _selectedViewIndex = value;
                    OnPropertyChanged("SelectedViewIndex");

                    // Refresh the view
                    Views[_selectedViewIndex].Value.Refresh();
                }
            }
        }

        /// <summary>
        /// The order matters: the plugin must be loaded before ClearProfile, and the edit view is
        /// added and selected before the summary view exists.
        /// </summary>
        internal void CreateProfile()
        {
            // With the dirty bit and path cleared, the fresh profile counts as unsaved only when
            // the plugin reports a change, and a later Save asks for a path.
            internalDirtyBit = false;
            LastProfilePath = null;

            // Load fresh plugin
            LoadPlugin(solutionGuid);

            // Load new profile
            PluginInterface.ClearProfile();

            // Create profile view
            Views.Clear();
            Views.Add(new KeyValuePair<string, PluginView>(Resources.EditHeader, PluginInterface.GetProfileEditor()));
            // The view is refreshed only when the index actually changes, e.g. from 1 after an
            // EditProfile to 0.
            SelectedViewIndex = 0;

            // Create summary view
            Views.Add(new KeyValuePair<string, PluginView>(Resources.SummaryHeader, PluginInterface.GetSummaryViewer()));
            // A plugin that returns no control for either view makes creation fail with the UCNull
            // message.
            if (Views.Any(v=>v.Value==null))
            {
                throw new Exception(Resources.UCNull);
            }
        }

        /// <summary>
        /// Set only in the constructor; EditProfile does not change it, so saves always file recent
        /// entries under this guid.
        /// </summary>
        private Guid solutionGuid;
        /// <summary>
        /// Set true only when writing the file fails; cleared by CreateProfile, EditProfile and a
        /// successful save.
        /// </summary>
        private bool internalDirtyBit;

        /// <summary>
        /// The steps run in order: read and parse the file, pick the plugin by the profile's
        /// Solution guid, push the XML into it with a 5 timeout, record the path, then rebuild the
        /// views. LoadProfile failures surface with OpenFailed text.
        /// </summary>
        internal void EditProfile(string path)
        {
            internalDirtyBit = false;
            // Load file content
            Profile profile = LoadProfile(path);

            // Load corresponding plugin
            LoadPlugin(profile.Solution);

            // Load profile in plugin with timeout, set profile is our api
            new ThreadInvoker().RunWithTimeout(() => { PluginInterface.SetProfile(profile.ProfileXml); }, 5);

            // Set only once the plugin holds the new profile, so a failed load keeps the path of
            // the profile the plugin still holds.
            LastProfilePath = path;

            // Create editing and summary views
            Exception ex = null;
            // The views are rebuilt through the dispatcher. An exception thrown there is stored in
            // ex and rethrown here, after Invoke returns, once the plugin's profile has been
            // cleared.
            InvokeInDispatcher(() =>
            {
                try
                {
                    Views.Clear();
                    Views.Add(new KeyValuePair<string, PluginView>(Resources.EditHeader, PluginInterface.GetProfileEditor()));
                    Views.Add(new KeyValuePair<string, PluginView>(Resources.SummaryHeader, PluginInterface.GetSummaryViewer()));
                    // An opened profile starts on the summary view; index 1 exists because both
                    // views were just added.
                    SelectedViewIndex = 1;
                }
                catch (Exception e)
                {
                    PluginInterface.ClearProfile();
                    ex = e;
                }
            });
            if (ex != null)
            {
                throw ex;
            }
            // A null view is found only after the dispatcher work finishes; the plugin's profile
            // is cleared before reporting UCNull.
            if (Views.Any(v => v.Value == null))
            {
                PluginInterface.ClearProfile();
                throw new Exception(Resources.UCNull);
            }
        }

        /// <summary>
        /// Load profile from path and returns it
        /// </summary>
        /// <param name="path">Path to profile</param>
        /// <returns></returns>
        private Profile LoadProfile(string path)
        {
            // Only these three failure types are turned into OpenFailed messages with a reason.
            // Any other exception, including one from the Profile constructor, passes up
            // unchanged.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                // EditProfile uses the Profile's Solution guid to choose the plugin and its
                // ProfileXml as the content to load.
                return new Profile(doc);
            }
            catch (XmlException)
            {
                throw new Exception(String.Format(Resources.OpenFailed, Resources.LoadParseFailure));
            }
            catch (FileNotFoundException)
            {
                throw new Exception(String.Format(Resources.OpenFailed, Resources.ProfileNotExists));
            }
            catch (UnauthorizedAccessException)
            {
                throw new Exception(String.Format(Resources.OpenFailed, Resources.Unauthorized));
            }
        }

        /// <summary>
        /// Validation runs first, so an invalid profile throws and is never returned. Both calls
        /// share one ValidateTimeout.
        /// </summary>
        internal XmlDocument GetProfile()
        {
            // Stays null if the plugin returns null, which SaveProfile reports as GetProfileNull.
            XmlDocument result = null;

            new ThreadInvoker().RunWithTimeout(() =>
            {
                PluginInterface.ValidateProfile();
                result = PluginInterface.GetProfile();
            }, PluginEditor.ValidateTimeout);

            return result;
        }

        /// <summary>
        /// Load plugin dll according to guid.
        /// </summary>
        /// <param name="solutionGuid"></param>
        private void LoadPlugin(Guid solutionGuid)
        {
            // The loaded plugin is reused while the guid matches; after ResetPluginInterface the
            // next call looks it up again.
            if (PluginInterface == null || !PluginInterface.Solution.PluginGuid.Equals(solutionGuid))
            {
                PluginInterface = FindLoadedPlugin(solutionGuid);
            }
        }

        private IPluginEditor_1_0 FindLoadedPlugin(Guid solutionGuid)
        {
            // A null result means no plugin is registered for the guid. The error names the
            // solution when KnownSolutions has it and shows the raw guid otherwise.
            IPluginEditor_1_0 plugin = Plugins.GetPlugin(solutionGuid);

            if (plugin == null)
            {
                string msg = "";
                if (KnownSolutions.Solutions.ContainsKey(solutionGuid))
                {
                    msg = String.Format(Resources.PluginEditorCannotFindPluginWithName, KnownSolutions.Solutions[solutionGuid]);
                }
                else
                {
                    msg = String.Format(Resources.PluginEditorCannotFindPluginWithGuid, solutionGuid.ToString());
                }

                throw new Exception(msg);
            }

            return plugin;
        }

        /// <summary>
        /// Refresh all views
        /// </summary>
        public void Refresh()
        {
            // Calls Refresh on every view in list order, which is the edit view first and then the
            // summary view.
            foreach (var view in Views)
            {
                view.Value.Refresh();
            }
        }

        public ICommand NewProfileCommand
        {
            get
            {
                // Each read of the property builds a new command. SaveIfNeeded within this class
                // never returns Failed, so Success and None both continue to CreateProfile, while
                // Canceled and Error stop.
                return new RelayCommand(x =>
                    {
                        try
                        {
                            // Save profile if needed
                            SaveResult res = SaveIfNeeded();
                            if (res == SaveResult.Canceled || res == SaveResult.Error)
                            {
                                return;
                            }

                            CreateProfile();
                        }
                        catch (Exception ex)
                        {
                            // An empty exception message falls back to UnknownError inside the
                            // CreateProfileFailed text.
                            string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                            HandleException(String.Format(Resources.CreateProfileFailed, msg));
                        }
                    });
            }
        }

        /// <summary>
        /// Saves profile without asking file path
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // A new profile has a null LastProfilePath, so SaveProfile asks for a path and
                // this acts like Save As.
                return new RelayCommand(x =>
                    {
                        // Save profile
                        new ThreadInvoker().RunInBGThread(Resources.SavingProfile, () => { SaveProfile(LastProfilePath); });
                    });
            }
        }

        /// <summary>
        /// Saves profile with asking file path from user
        /// </summary>
        public ICommand SaveAsCommand
        {
            get
            {
                // No path is passed, so SaveProfile always shows the file dialog.
                return new RelayCommand(x =>
                    {
                        // Save profile
                        new ThreadInvoker().RunInBGThread(Resources.SavingProfile, () => { SaveProfile(); });
                    });
            }
        }

        public ICommand ShowInfoCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    try
                    {
                        string info = PluginInterface.GetInfo();
                        // A null info string is reported directly, while exceptions from the
                        // plugin go through HandleException.
                        if (info == null)
                        {
                            MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToShowInfo, Resources.InfoIsNull), false);
                        }
                        else
                        {
                            Info.ShowInfo(info, String.Format(Resources.InfoTitle, PluginInterface.Solution.Title));
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                        HandleException(String.Format(Resources.FailedToShowInfo, msg));
                    }
                });
            }
        }

        public ICommand ShowHelpCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    try
                    {
                        System.Uri help = PluginInterface.GetHelp();
                        // A null help URI is reported directly, while exceptions from the plugin
                        // go through HandleException.
                        if (help == null)
                        {
                            MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToShowHelp, Resources.HelpIsNull), false);
                        }
                        else
                        {
                            Help.ShowHelp(help, String.Format(Resources.HelpTitle, PluginInterface.Solution.Title));
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                        HandleException(String.Format(Resources.FailedToShowHelp, msg));
                    }
                });
            }
        }
        /// <summary>
        /// Save profile
        /// </summary>
        /// <param name="selectedFile"></param>
        /// <returns></returns>
        private bool SaveProfile(string selectedFile = null)
        {
            // The flow runs in order: show the validating modal, validate and fetch the XML,
            // switch the modal text to saving, get a path if needed, and write the file. Only then
            // are the dirty bit and path updated and the file moved into this solution's recent
            // list. It returns true only after a successful write, and finally hides the modal on
            // every return.
            try
            {
                ViewModelEventAggregator.ShowModal(true, Resources.ValidatingProfile);

                // Get profile
                XmlDocument profile = GetProfile();

                if (profile == null)
                {
                    HandleException(String.Format(Resources.SaveProfileFailed, Resources.GetProfileNull));
                    return false;
                }

                // Save profile
                try
                {
                    ViewModelEventAggregator.ShowModal(true, Resources.SavingProfile);

                    // File path is not given, ask user for one
                    if (string.IsNullOrEmpty(selectedFile))
                    {
                        // Dispatcher.Invoke waits for the dialog to close, so the captured
                        // selectedFile holds the user's choice when the next check runs.
                        Action action = () =>
                        {
                            selectedFile = AskUserForFilePath();
                        };

                        InvokeInDispatcher(action);
                    }

                    // If selected file is still empty, no file name was chosen
                    if (string.IsNullOrEmpty(selectedFile))
                    {
                        return false;
                    }

                    // Save using selected file
                    profile.Save(selectedFile);
                }
                catch (Exception e)
                {
                    // Only a failure to get a path or write the file sets the dirty bit, so
                    // UnsavedDataExist stays true even if the plugin says nothing changed.
                    // Validation failures reach the outer catches and leave the bit unchanged.
                    internalDirtyBit = true;
                    string msg = !string.IsNullOrEmpty(e.Message) ? e.Message : Resources.UnknownError;
                    HandleException(String.Format(Resources.SaveProfileFailed, msg));
                    return false;
                }

                internalDirtyBit = false;
                LastProfilePath = selectedFile;

                // If selected file was a recent file, remove it from there
                RecentFiles.Instance.RecentFilesList
                           .Where(x => x.RecentFiles.Contains(new RecentFile() { FilePath = selectedFile }))
                           .ToList()
                           .ForEach(s => s.RecentFiles.RemoveAll(f => f.FilePath == selectedFile));

                // The group is created first, so the First call below always finds one.
                if (!RecentFiles.Instance.RecentFilesList.Exists(x => x.Solution == solutionGuid))
                {
                    RecentFiles.Instance.RecentFilesList.Add(new SolutionRecentFiles(solutionGuid));
                }

                RecentFiles.Instance.RecentFilesList.First(x => x.Solution == solutionGuid).AddFile(selectedFile);

                return true;
            }
            catch (InvalidProfileException pex)
            {
                // An empty message here falls back to InvalidProfileError instead of UnknownError.
                string msg = !string.IsNullOrEmpty(pex.Message) ? pex.Message : Resources.InvalidProfileError;
                HandleException(String.Format(Resources.SaveProfileFailed, msg));
                return false;
            }
            catch (Exception ex)
            {
                string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                HandleException(String.Format(Resources.SaveProfileFailed, msg));
                return false;
            }
            finally
            {
                // Runs after the early returns as well, so the modal never stays open after a save
                // attempt.
                ViewModelEventAggregator.ShowModal(false, "");
            }
        }

        private void HandleException(string msg)
        {
            // Both steps run through the dispatcher, so any thread can report an error this way;
            // Invoke blocks until the delegate returns.
            InvokeInDispatcher(() =>
                {
                    ViewModelEventAggregator.ShowModal(false, "");
                    MessageBoxView.Error(Resources.MessageBoxTitle, msg, false); 
                });
        }

        /// <summary>
        /// Invokes given action in dispatcher
        /// </summary>
        /// <param name="action"></param>
        private void InvokeInDispatcher(Action action)
        {
            // Dispatcher.Invoke is synchronous: from a worker thread it waits, and on the UI
            // thread it runs the action inline. Application.Current must exist.
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Shows dialog box for user to choose profile path
        /// </summary>
        /// <returns></returns>
        private string AskUserForFilePath()
        {
            // Configure save file dialog box
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.DefaultExt = ".xml";
            // The filter has a single XML entry, and FilterIndex is 1-based, so the value 1
            // selects it.
            fileDialog.Filter = string.Format("{0} (*.xml)|*.xml", Resources.MainViewModelOpenFileDialogXML);
            fileDialog.FilterIndex = 1;
            // A name longer than 250 characters is rejected: e.g. a 251-character path shows
            // FileTooLong, and e.Cancel keeps the dialog open so another name can be chosen.
            fileDialog.FileOk += (sender, e) =>
            {
                try
                {
                    // Check path length. If long, throw
                    if (fileDialog.FileName.Length > 250)
                    {
                        HandleException(Resources.FileTooLong);
                        e.Cancel = true;
                    }
                }
                catch (PathTooLongException)
                {
                    HandleException(Resources.FileTooLong);
                    e.Cancel = true;
                }
                catch (Exception ex)
                {
                    HandleException(ex.Message);
                    e.Cancel = true;
                }
            };

            // Stays empty when the dialog is not confirmed, which SaveProfile treats as no file
            // chosen.
            string selectedFile = string.Empty;

            // Show save file dialog and wait for user input
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                selectedFile = fileDialog.FileName;
            }

            return selectedFile;
        }

        /// <summary>
        /// Return true iff there are unsaved changes that should be saved
        /// </summary>
        private bool UnsavedDataExist
        {
            // Needs a loaded plugin, because PluginInterface is read without a null check.
            get { return internalDirtyBit || PluginInterface.IsProfileChanged; }
        }

        /// <summary>
        /// In this class, SaveIfNeeded returns every value except Failed.
        /// </summary>
        internal enum SaveResult
        {
            Success = 0,
            Failed = 1,
            Canceled = 2,
            Error = 3,
            None = 4
        }

        /// <summary>
        /// Saves solution if needed and returns the result.
        /// </summary>
        internal SaveResult SaveIfNeeded()
        {
            // With nothing unsaved it returns None without asking. Otherwise the question runs on
            // the dispatcher: a null answer means Canceled, No gives Success without saving, and
            // Yes saves to LastProfilePath. For example, with Yes on a new profile and the file
            // dialog cancelled, SaveProfile returns false and the result is Canceled.
            try
            {
                // Action will be called in dispatcher thread and save will contain the answer
                Action ac = null;
                bool? save = false;

                if (UnsavedDataExist)
                {
                    // Ask if user wants to save
                    ac = () =>
                        {
                            MessageBoxView.AskOrCancel(Resources.MessageBoxTitle, Resources.DoYouWantToSave, res => save = res, false);
                        };
                    InvokeInDispatcher(ac);
                }
                else
                {
                    return SaveResult.None;
                }

                if (save == null)
                {
                    return SaveResult.Canceled;
                }

                if (save.Value && !SaveProfile(LastProfilePath))
                {
                    return SaveResult.Canceled;
                }

                return SaveResult.Success;
            }
            catch (Exception ex)
            {
                string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                HandleException(msg);
                return SaveResult.Error;
            }
        }

        /// <summary>
        /// Same as SaveCommand, for callers outside the command bindings.
        /// </summary>
        internal void Save()
        {
            // Save profile
            new ThreadInvoker().RunInBGThread(Resources.SavingProfile, () => { SaveProfile(LastProfilePath); });
        }

        /// <summary>
        /// Same as SaveAsCommand, for callers outside the command bindings.
        /// </summary>
        internal void SaveAs()
        {
            // Save profile
            new ThreadInvoker().RunInBGThread(Resources.SavingProfile, () => { SaveProfile(); });
        }

        internal void ResetPluginInterface()
        {
            // The next LoadPlugin asks Plugins for the plugin again, even for the same guid.
            PluginInterface = null;
        }
    }
}
