using System;
using ProfileEditorDLL.Models;
using ProfileEditorCommons;
using System.Windows.Controls;
using Intel.SCSUICommons.Commands;
using System.Windows.Input;
using ProfileEditorDLL.Properties;
using System.Xml;
using Intel.SCSUICommons.Controls;
using System.Threading;
using System.Windows.Threading;

namespace ProfileEditorDLL.ViewModels
{
    /// <summary>
    /// View model for a dialog that edits one profile in a plugin and closes through DialogResult.
    /// </summary>
    public class PluginEditorWrapperViewModel : ViewModelBase
    {
        IPluginEditor_1_0 _plugin;
        private bool? _dialogResult;

        /// <summary>
        /// Constructor of plugin editor view model wrapper.
        /// Profile wil be loaded with empty profile.
        /// </summary>
        /// <param name="solutionGuid"></param>
        public PluginEditorWrapperViewModel(Guid solutionGuid)
        {
            ToShowModal = false; // Default

            // Subscribes to a shared event; ProfileEditor unsubscribes once the dialog has closed.
            ViewModelEventAggregator.OnShowModal += OnShowModal;

            // Load plugin
            _plugin = Plugins.GetPlugin(solutionGuid);

            // Set new profile
            _plugin.ClearProfile();

            // Get User control
            PluginUserControl = _plugin.GetProfileEditor();
            if (PluginUserControl == null)
            {
                throw new Exception(Resources.UCNull);
            }

            DialogResult = null;
        }

        internal void OnShowModal(bool toShow, string text)
        {
            ToShowModal = toShow;

            if (toShow)
            {
                // Text changes only when showing, so hiding keeps the previous text.
                ModalText = text;
            }

            // Also notify NoModal
            OnPropertyChanged(new string[] { "ToShowModal", "ModalText", "NoModal" });
        }

        /// <summary>
        /// Constructor of plugin editor view model wrapper, for loading profile.
        /// </summary>
        /// <param name="profile">XmlDocument of profile to load to solution</param>
        public PluginEditorWrapperViewModel(XmlDocument profile)
        {
            ToShowModal = false; // Default

            ViewModelEventAggregator.OnShowModal += OnShowModal;
            
            // Load plugin
            _plugin = Plugins.GetPlugin(new Profile(profile).Solution);

            // Load profile into plugin
            new ThreadInvoker().RunWithTimeout(() => { _plugin.SetProfile(profile); }, 5);

            // Get User control
            PluginUserControl = _plugin.GetProfileEditor();
            // Clears the plugin so it does not keep the profile just loaded after the constructor
            // fails.
            if (PluginUserControl == null)
            {
                _plugin.ClearProfile();
                throw new Exception(Resources.UCNull);
            }

            DialogResult = null;
        }

        /// <summary>
        /// Returns true iff not modal
        /// </summary>
        public bool NoModal
        {
            get
            {
                return !ToShowModal;
            }
        }

        /// <summary>
        /// Should show modal control
        /// </summary>
        public bool ToShowModal { get; set; }

        /// <summary>
        /// Text to show in modal control
        /// </summary>
        public string ModalText { get; set; }

        /// <summary>
        /// Returns header for tab. Simple the plugin title
        /// </summary>
        public string Header
        {
            get
            {
                return _plugin.Solution.Title;
            }
        }

        /// <summary>
        /// Provides profile dialog result to be used as close editor window
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                OnPropertyChanged("DialogResult");
            }
        }

        public UserControl PluginUserControl { get; set; }

        /// <summary>
        /// Return profile
        /// </summary>
        public XmlDocument Profile
        {
            // On failure this shows an error and returns null, so callers must check for null.
            get
            {
                try
                {
                    // get profile and return
                    XmlDocument profile = null;
                    new ThreadInvoker().RunWithTimeout(() => { profile = _plugin.GetProfile(); }, 5);
                    if (profile == null)
                    {
                        throw new Exception(Resources.GetProfileNull);
                    }
                    return profile;
                }
                catch (Exception ex)
                {
                    string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                    MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.SaveProfileFailed, msg), false);
                    return null;
                }
            }
        }

        /// <summary>
        /// Command to save profile and close the plugin editor
        /// </summary>
        public ICommand SaveProfileCommand
        {
            get
            {
                return new RelayCommand(x =>
                    {
                        ViewModelEventAggregator.ShowModal(true, Resources.SavingProfile);

                        // Dispatcher of the calling UI thread
                        Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

                        // Create thread for saving
                        Thread thread = new Thread(() =>
                            {
                                // Validate and set close
                                try
                                {
                                    // Validation runs off the UI thread so the modal overlay can
                                    // show while it works; a timeout or a validation exception
                                    // keeps the window open.
                                    new ThreadInvoker().RunWithTimeout(() => { _plugin.ValidateProfile(); }, PluginEditor.ValidateTimeout);
                                    // Put on queue of dispatcher thread to close the window
                                    dispatcher.Invoke((Action)(() =>
                                    {
                                        // Setting DialogResult to true is what closes the editor
                                        // window.
                                        DialogResult = true;
                                        ViewModelEventAggregator.ShowModal(false, "");
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    // Validation failed, show message box and don't close
                                    dispatcher.Invoke((Action)(() =>
                                        {
                                            string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                                            MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.SaveProfileFailed, msg), false);
                                            ViewModelEventAggregator.ShowModal(false, "");
                                        }));
                                }
                            });

                        thread.Start();
                    });
            }
        }

        /// <summary>
        /// Command to cancel and close the plugin editor
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(x =>
                    {
                        DialogResult = false;
                    });
            }
        }

        public ICommand ShowInfoCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    try
                    {
                        string info = _plugin.GetInfo();
                        if (info == null)
                        {
                            MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToShowInfo, Resources.InfoIsNull), false);
                        }
                        else
                        {
                            Info.ShowInfo(info, String.Format(Resources.InfoTitle, _plugin.Solution.Title));
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                        MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToShowInfo, msg), false);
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
                        System.Uri help = _plugin.GetHelp();
                        if (help == null)
                        {
                            MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToShowHelp, Resources.HelpIsNull), false);
                        }
                        else
                        {
                            Help.ShowHelp(help, String.Format(Resources.HelpTitle, _plugin.Solution.Title));
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = !string.IsNullOrEmpty(ex.Message) ? ex.Message : Resources.UnknownError;
                        MessageBoxView.Error(Resources.MessageBoxTitle, String.Format(Resources.FailedToShowHelp, msg), false);
                    }
                });
            }
        }
    }
}
