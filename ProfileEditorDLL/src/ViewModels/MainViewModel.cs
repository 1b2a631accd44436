using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml;
using Intel.SCSUICommons.Commands;
using Intel.SCSUICommons.Controls;
using Microsoft.Win32;
using ProfileEditorCommons;
using ProfileEditorDLL.Models;
using ProfileEditorDLL.Properties;

namespace ProfileEditorDLL.ViewModels
{
    /// <summary>
    /// Main view model class.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Public members
     
        /// <summary>
        /// Gets a bool value indicating if the plugin list is empty or not.
        /// </summary>
        public bool NoPlugins
        {
            // Raised with each refresh and import of the list.
            get { return this.PluginsCollection.Count == 0; }
        }

        /// <summary>
        /// Gets the plugin instance selected View Model. No need to do SAVE checking.
        /// </summary>
        PluginButtonViewModel selectedPlugin
        {
            get { return this._selectedPlugin; }
            // Skips the save prompt, so callers must already have dealt with unsaved changes or
            // have nothing to lose. The value must not be null, because ShowControl is called on
            // it.
            set
            {
                this._selectedPlugin = value;

                // Show new Editor
                this._selectedPlugin.ShowControl();

                // Update property for UI visibility
                OnPropertyChanged("SelectedPlugin");
            }
        }

        /// <summary>
        /// Gets or sets the plugin instance selection.
        /// </summary>
        public PluginButtonViewModel SelectedPlugin
        {
            get { return selectedPlugin; }
            set
            {
                // The save prompt is needed only when a plugin is already shown.
                if (selectedPlugin != null)
                {
                    PluginEditorViewModel.SaveResult saveResult = selectedPlugin.SaveIfNeeded();
                    // Switching happens only when saving succeeded or was not needed. Canceled or
                    // Error keeps the current plugin.
                    if (saveResult != PluginEditorViewModel.SaveResult.Canceled && saveResult != PluginEditorViewModel.SaveResult.Error)
                    {
                        selectedPlugin = value;
                    }

                    // If the user doesn't save, don't change the plugin.
                }
                else
                {
                    // No prompt, initial selection
                    selectedPlugin = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of plugins.
        /// </summary>
        public ObservableCollection<PluginButtonViewModel> PluginsCollection
        {
            get { return this.pluginListCollection; }
            set
            {
                this.pluginListCollection = value;
                OnPropertyChanged("PluginsCollection");
            }
        }

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            // Valid plugin flag. Assume we have at least one valid plugin.
            this.validPluginExists = true;

            // NoModal is derived from ToShowModal, so all three names are raised together.
            ToShowModal = false;
            ViewModelEventAggregator.OnShowModal += (toShow, modalMessage) =>
                {
                    ToShowModal = toShow;
                    // Hiding keeps the previous ModalText. Only showing replaces it.
                    if (toShow)
                        ModalText = modalMessage;
                    OnPropertyChanged("ToShowModal", "ModalText", "NoModal");
                };
            ViewModelEventAggregator.OnRefreshList += RefreshPlugins;

            ThreadInvoker threadInvoker = new ThreadInvoker();
            // Loading runs off the UI thread. Work that touches bound collections goes back
            // through the dispatcher.
            threadInvoker.RunInBGThread(Resources.LoadingPlugins, () =>
            {
                try
                {
                    // Load the plugin scripts
                    Plugins.LoadPlugins();
                    // Update the valid plugin flag
                    this.validPluginExists = Plugins.PluginsList.Where(p => p.Valid).Any();

                    this.OnPropertyChanged("PluginList");

                    // Remove recent files whose plugin is not loaded
                    RecentFiles.Instance.RecentFilesList.RemoveAll(x => Plugins.GetPlugin(x.Solution) == null);

                    // The ObservableCollection is bound to the UI, so it is rebuilt on the
                    // dispatcher thread.
                    InvokeInDispatcher(RefreshPlugins);
                }
                catch (Exception ex)
                {
                    // An exception with an empty message still shows readable text.
                    string errMsg = (!string.IsNullOrEmpty(ex.Message)) ? ex.Message : Resources.UnknownError;
                    HandleException(errMsg);
                }
            });
        }

        /// <summary>
        /// Refreshes the plugins.
        /// </summary>
        void RefreshPlugins()
        {
            // Each refresh replaces the whole collection. Any earlier entries and their state are
            // dropped.
            this.PluginsCollection = new ObservableCollection<PluginButtonViewModel>();
            try
            {
                foreach (PluginEditor plugin in Plugins.PluginsList)
                {
                    PluginButtonViewModel pb = GetPluginButtonViewModel(plugin);

                    // Valid plugins are pushed to the front and invalid ones appended. Valid
                    // entries end up first, in reverse load order. For example, [A valid, B
                    // invalid, C valid] gives [C, A, B].
                    if (plugin.Valid)
                    {
                        pluginListCollection.Insert(0, pb);
                    }
                    else
                    {
                        this.PluginsCollection.Add(pb);
                    }
                }

                // With no entries, nothing is selected and opening profiles is disabled.
                if (this.PluginsCollection.Count == 0)
                {
                    validPluginExists = false;
                }
                else
                {
                    // The first entry is valid whenever any valid plugin exists. The private
                    // setter selects it without a save prompt.
                    selectedPlugin = this.PluginsCollection[0];
                }
            }
            catch (Exception ex)
            {
                // After an error, the partly built list is still announced below.
                MessageBoxView.Error(ex.Message);
            }

            // Notify the possible change
            OnPropertyChanged("PluginsCollection", "NoPlugins");
        }
        #endregion

        #region View Model Properties

        /// <summary>
        /// Gets a value indicating if NOT to show the modal.
        /// </summary>
        public bool NoModal
        {
            get { return !ToShowModal; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the vm should show the modal or not.
        /// </summary>
        public bool ToShowModal { get; set; }

        /// <summary>
        /// Gets or sets the text to show in the modal.
        /// </summary>
        public string ModalText { get; set; }

        /// <summary>
        /// Gets the Command to open an existing file from the file system.
        /// </summary>
        public ICommand OpenExistingFileCommand
        {
            get
            {
                // Each read builds a new command, so bindings keep whichever instance they got
                // first.
                return new RelayCommand(x =>
                {
                    ThreadInvoker threadInvoker = new ThreadInvoker();
                    // The save prompt and the profile load run on a background thread. Only the
                    // file dialog is marshalled to the UI.
                    threadInvoker.RunInBGThread(Resources.OpeningProfile, () =>
                    {
                        // Check if the actual configuration has changes, and save it if needed. While
                        // plugins are still loading nothing is selected and there is nothing to save.
                        PluginEditorViewModel.SaveResult saveResult = selectedPlugin != null ? selectedPlugin.SaveIfNeeded() : PluginEditorViewModel.SaveResult.None;

                        if (saveResult != PluginEditorViewModel.SaveResult.Error && saveResult != PluginEditorViewModel.SaveResult.Canceled)
                        {
                            bool? res = null;
                            OpenFileDialog fileDialog = new OpenFileDialog { DefaultExt = ".xml", Filter = String.Format("{0} (*.xml)|*.xml", Resources.MainViewModelOpenFileDialogXML), Multiselect = false };

                            // Dispatcher.Invoke is synchronous, so res is set before the check
                            // below.
                            InvokeInDispatcher(() => res = fileDialog.ShowDialog());
                            if (res.HasValue && res.Value)
                            {
                                // Still on the background thread. OpenProfile marshals the
                                // selection change itself.
                                OpenProfile(fileDialog.FileName);
                            }
                        }
                    });
                }, c =>
                    {
                        // The flag starts true, so this stays enabled while plugins are still
                        // loading.
                        return this.validPluginExists; // If at least there's one valid plugin, we can try to open a profile.
                    });
            }
        }

        /// <summary>
        /// Gets the exit application command.
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    ThreadInvoker threadInvoker = new ThreadInvoker();
                    threadInvoker.RunInBGThread(Resources.ClosingProfile, () =>
                    {
                        PluginEditorViewModel.SaveResult saveResult = PluginEditorViewModel.SaveResult.Canceled;
                        // With nothing selected there is nothing to save, so the app exits at
                        // once.
                        if (selectedPlugin == null)
                        {
                            // No Profile loaded, close app
                            System.Windows.Application.Current.Dispatcher.InvokeShutdown();
                            return;
                        }

                        saveResult = selectedPlugin.SaveIfNeeded();
                        // Canceled or Error keeps the app open, so unsaved changes are not lost.
                        if (saveResult != PluginEditorViewModel.SaveResult.Canceled && saveResult != PluginEditorViewModel.SaveResult.Error)
                        {
                            System.Windows.Application.Current.Dispatcher.InvokeShutdown();
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Gets the show info command.
        /// </summary>
        public ICommand ShowEditorInfoCommand
        {
            get
            {
                return new RelayCommand(x =>
                    {
                        // Show info dialog
                        string info = Resources.Info.Replace("@0@", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        Info.ShowInfo(info, Resources.ProfileEditorInfo);
                    });
            }
        }

        /// <summary>
        /// Gets the show editor help command.
        /// </summary>
        public ICommand ShowEditorHelpCommand
        {
            get
            {
                return new RelayCommand(x =>
                        {
                            // Show Help
                            Help.ShowHelp(new Uri(Path.Combine(_HelpCacheFolder, "default.htm")), Resources.ProfileEditorHelp);
                        });
            }
        }

        /// <summary>
        /// Gets the save command.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(
                    x =>
                        {
                            // A no-op before any plugin is selected, for example Ctrl+S while
                            // loading.
                            if (selectedPlugin != null)
                            {
                                selectedPlugin.Save();
                            }});
            }
        }

        /// <summary>
        /// Gets the save as command.
        /// </summary>
        public ICommand SaveAsCommand
        {
            get
            {
                return new RelayCommand(
                    x =>
                    {
                        if (selectedPlugin != null)
                        {
                            selectedPlugin.SaveAs();
                        }
                    });
            }
        }

        /// <summary>
        /// Gets the import plugin command.
        /// </summary>
        public ICommand ImportPluginCommand
        {
            get 
            {
                return new RelayCommand(
                    x =>
                    {
                        // Starts as Success so that, with nothing selected, the import goes ahead
                        // without a prompt.
                        var saveResult = PluginEditorViewModel.SaveResult.Success;

                        if (selectedPlugin != null)
                        {
                            saveResult = selectedPlugin.SaveIfNeeded();
                        }

                        // This runs on the UI thread, so the dialogs below are shown directly.
                        if (saveResult != PluginEditorViewModel.SaveResult.Canceled && saveResult != PluginEditorViewModel.SaveResult.Error)
                        {
                            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog { RootFolder = Environment.SpecialFolder.Desktop };
                            var dialogResult = folderDialog.ShowDialog();
                            if (dialogResult != System.Windows.Forms.DialogResult.OK)
                            {
                                return; // show app
                            }

                            try
                            {
                                bool? ok = CheckDirectorySize(folderDialog);
                                // A null answer counts as a refusal.
                                if (!ok.GetValueOrDefault() || !ok.HasValue)
                                {
                                    return;
                                }

                                this.ImportPlugin(folderDialog.SelectedPath);
                            }
                            catch (Exception ex)
                            {
                                string errMsg = (!string.IsNullOrEmpty(ex.Message)) ? ex.Message : Resources.UnknownError;

                                // Failures from the size check or the import are reported with the
                                // folder name.
                                MessageBoxView.Error(Resources.MessageBoxTitle, string.Format(Resources.FailedToImport, Path.GetFileName(folderDialog.SelectedPath), errMsg), true);
                            }
                        }
                    });
            }
        }

        private void ImportPlugin(string path)
        {
            string msg;
            try
            {
                bool displayMessage = false;

                // Load the plugin
                PluginEditor plugin = Plugins.LoadPlugin(path);

                // An invalid plugin is reported with its validation message and never added.
                if (!plugin.Valid)
                {
                    MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToImport, Path.GetFileName(path), plugin.ValidationErrorMessage), true);
                    return; // Done
                }

                List<PluginEditor> existingPlugins = Plugins.GetPlugins(plugin);

                msg = "";

                existingPlugins.ForEach(p =>
                {
                    IPluginEditor_1_0 existingPlugin = p.Editor;

                    // Same solution means a version upgrade or downgrade notice. A missing version
                    // aborts the import through the catch below.
                    if (p.Editor.Solution.Equals(plugin.Editor.Solution))
                    {
                        Version existingVersion = existingPlugin.GetVersion();
                        Version importedVersion = plugin.Editor.GetVersion();
                        if (existingVersion == null || importedVersion == null)
                        {
                            throw new Exception(Resources.VersionNull);
                        }

                        msg += string.Format(Resources.ImportExistingPlugin, existingPlugin.Solution.Title, existingVersion.ToString(), importedVersion.ToString()) + Environment.NewLine;
                        displayMessage = true;
                    }
                    else if (Path.GetDirectoryName(p.DllPath).Equals(Path.GetDirectoryName(plugin.DllPath)))
                    {
                        msg += string.Format(Resources.ImportDetectSamePath, p.Editor.Solution.Title) + Environment.NewLine;
                        displayMessage = true;
                    }
                });

                msg = msg.TrimEnd('\r', '\n');

                // Found other plugin with the same solution id or same DLL path.
                if (displayMessage)
                {
                    bool? res = false;
                    // res starts false, so if no answer arrives the import is abandoned.
                    MessageBoxView.Ask(Resources.MessageBoxTitle, msg, dres => res = dres, true);

                    if (!res.GetValueOrDefault() || !res.HasValue)
                    {
                        return; // done
                    }
                }

                // Add the plugin
                Plugins.AddPlugin(plugin);

                // Evaluate if a plugin with the same guid exists in list and remove
                this.PluginsCollection.Remove(this.PluginsCollection.FirstOrDefault(x => x.Solution.Valid && x.Solution.SolutionInfo.PluginGuid == plugin.Editor.Solution.PluginGuid));

                PluginButtonViewModel pvm = GetPluginButtonViewModel(plugin);

                // Appended at the end, unlike a refresh, which puts valid plugins first.
                this.PluginsCollection.Add(pvm);
                OnPropertyChanged("NoPlugins");
                // No save prompt here, because unsaved changes were handled before the folder
                // dialog.
                selectedPlugin = pvm;

                validPluginExists = Plugins.PluginsList.Any(p => p.Valid);
            }
            catch (Exception ex)
            {
                string errMsg = (!string.IsNullOrEmpty(ex.Message)) ? ex.Message : Resources.UnknownError;

                MessageBoxView.Error(Resources.MessageBoxTitle, string.Format(Resources.FailedToImport, Path.GetFileName(path), errMsg), true);
            }
        }

        private PluginButtonViewModel GetPluginButtonViewModel(PluginEditor plugin)
        {
            // Editor is read only for valid plugins. Invalid ones get an empty SolutionFramework.
            SolutionPlugin sol = new SolutionPlugin
            {
                SolutionInfo =
                    plugin.Valid ?
                    new SolutionFramework
                    {
                        PluginGuid = plugin.Editor.Solution.PluginGuid,
                        Title = plugin.Editor.Solution.Title
                    } :
                    new SolutionFramework(),
                Path = plugin.DllPath,
                Valid = plugin.Valid,
                ValidationErrorMessage = plugin.ValidationErrorMessage
            };

            PluginButtonViewModel pb = new PluginButtonViewModel(sol);
            System.Drawing.Icon ico = null;
            if (plugin.Valid)
            {
                try
                {
                    // A failing GetIcon is ignored and the default icon is used.
                    ico = plugin.Editor.GetIcon();
                }
                catch
                {
                    // do nothing
                }

                ico = ico ?? Resources.scs_appicon_all_24;
            }
            else
            {
                ico = Resources.scs_appicon_all_24;
            }

            // Converts the GDI icon handle into a WPF bitmap. Int32Rect.Empty takes the whole
            // icon.
            pb.SolutionIcon = Imaging.CreateBitmapSourceFromHIcon(ico.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            return pb;
        }

        /// <summary>
        /// Checks if the selected plugin directory is safe to import.
        /// </summary>
        private static bool? CheckDirectorySize(System.Windows.Forms.FolderBrowserDialog folderDialog)
        {
            bool? res = true;
            // Sums every file in all subfolders. An unreadable subfolder throws, and the caller
            // reports it as a failed import.
            long sum = Directory.GetFiles(folderDialog.SelectedPath, "*", SearchOption.AllDirectories).Sum(t => new FileInfo(t).Length);

            // about 10 MB
            if (sum >= 10485760)
            {
                var msg = Resources.AreYouSureThisIsTheFolder;
                MessageBoxView.Ask(Resources.MessageBoxTitle, msg, dres => res = dres, true);
            }

            return res;

        }
        #endregion

        #region PRIVATE

        /// <summary>
        /// Folder holding the cached help files.
        /// </summary>
        private static string _HelpCacheFolder = Path.Combine(Path.GetTempPath(), "SCSProfileEditor\\Help");

        /// <summary>
        /// Instance of the selected actual plugin.s
        /// </summary>
        private PluginButtonViewModel _selectedPlugin;

        /// <summary>
        /// List of plugins displayed in the list. This is bounded to the UI so it prompts the user if there are unsaved changes.
        /// Also shows a space in the UI.
        /// </summary>
        private ObservableCollection<PluginButtonViewModel> pluginListCollection;

        /// <summary>
        /// Flag indicating if we have at least one valid plugin loaded..
        /// </summary>
        private bool validPluginExists;

        /// <summary>
        /// Opens the selected profile. 
        /// </summary>
        /// <param name="selectedProfile">Selected profile.</param>
        private void OpenProfile(string selectedProfile)
        {
            XmlDocument doc = new XmlDocument();
            // External DTDs and entities are not fetched while loading the profile.
            doc.XmlResolver = null;
            try
            {
                doc.Load(selectedProfile);
                Profile profile = new Profile(doc);

                // Select the plugin for the profile
                PluginButtonViewModel plugin = PluginsCollection.FirstOrDefault(pbvm => pbvm.Solution.Valid && pbvm.Solution.SolutionInfo.PluginGuid == profile.Solution);

                if (plugin != null)
                {
                    // Selection changes on the UI thread without a save prompt, because the
                    // command already asked. Parsing then continues on this thread.
                    InvokeInDispatcher(new Action(() => { this.selectedPlugin = plugin; }));
                    plugin.OpenProfile(selectedProfile); // Try to parse it
                    return;
                }

                HandleException(string.Format(Resources.NoSuchPlugin, profile.Solution));
            }
            catch (XmlException)
            {
                // Xml load exception
                string xmlErr = string.Format(Resources.OpenFailed, Resources.LoadParseFailure);
                HandleException(xmlErr);
            }
            catch (FileNotFoundException)
            {
                string notFoundErr = string.Format(Resources.OpenFailed, Resources.ProfileNotExists);
                HandleException(notFoundErr);
            }
            catch (UnauthorizedAccessException)
            {
                string authErr = string.Format(Resources.OpenFailed, Resources.Unauthorized);
                HandleException(authErr);
            }
            catch (Exception ex)
            {
                string exErr = string.IsNullOrEmpty(ex.Message) ? Resources.UnknownError : ex.Message;
                HandleException(string.Format(Resources.OpenFailed, exErr)); // Show error
            }
        }

        private void HandleException(string msg)
        {
            InvokeInDispatcher(() =>
                {
                    // The loading modal is hidden first so it does not stay over the error box.
                    ViewModelEventAggregator.ShowModal(false, "");
                    MessageBoxView.Error(Resources.MessageBoxTitle, msg, false);
                });
        }

        private void InvokeInDispatcher(Action action)
        {
            // Blocks until the action has run. Callers rely on its results right after.
            Application.Current.Dispatcher.Invoke(action);
        }
        #endregion
    }
}
