/*
 * Defines the record describing a loaded solution plugin and the view model behind one plugin's
 * button and content area. The view model switches PluginControl between three views: the
 * recent-files list, the profile editor and, for invalid plugins, an error view. Recent files come
 * from the shared RecentFiles instance, are sorted by the files' last write times on disk, and are
 * handed to a recent-files view model whose open event calls OpenProfile. OpenProfile creates a
 * new profile for a null path or loads the given file on a background thread, and the save methods
 * forward to the editor only while it is the shown control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ProfileEditorDLL.Models;
using ProfileEditorDLL.Views;

using ProfileEditorCommons;


namespace ProfileEditorDLL
{
  public class SolutionPlugin
  {
    /// <summary>
    /// For an invalid plugin this is a default-constructed SolutionFramework, since only valid
    /// plugins have their GUID and title copied in.
    /// </summary>
    public SolutionFramework SolutionInfo { get; set; }
    public string Path { get; set; }
    public bool Valid { get; set; }
    // Valid == false
    public string ValidationErrorMessage { get; set; }
  }
}

namespace ProfileEditorDLL.ViewModels
{
  public class PluginButtonViewModel : ViewModelBase
  {
    #region Public Properties
    private SolutionPlugin _Solution;
    public SolutionPlugin Solution
    {
      get { return _Solution; }
      set
      {
        _Solution = value;
        OnPropertyChanged("Solution");
      }
    }
    public Guid PluginGuid
    {
      get
      {
        return Solution.SolutionInfo.PluginGuid;
      }
    }
    public string Title
    {
      get
      {
        // Invalid plugins have no title to show, so the DLL file name is used instead; a Path of
        // C:\plugins\x.dll gives x.dll.
        if (Solution.Valid)
          return Solution.SolutionInfo.Title;
        return System.IO.Path.GetFileName(Solution.Path);
      }
    }
    public string ErrorMessage
    {
      get
      {
        return string.Format(Properties.Resources.ErrorMessage, Solution.ValidationErrorMessage);
      }
    }

    private ImageSource _SolutionIcon;
    public ImageSource SolutionIcon
    {
      get { return _SolutionIcon; }
      set
      {
        _SolutionIcon = value;
        OnPropertyChanged("SolutionIcon");
      }
    }

    private ObservableCollection<RecentFileViewModel> _RecentFiles;
    public ObservableCollection<RecentFileViewModel> RecentFiles
    {
      get { return _RecentFiles; }
      set
      {
        _RecentFiles = value;
        OnPropertyChanged("RecentFiles");
      }
    }

    public void OpenProfile(string path)
    {
      // A null path means a new profile; it is created on the calling thread, with no busy modal.
      if (path == null)
      {
        try
        {
          pluginEditorViewModel.CreateProfile();
          PluginControl = this.pluginEditorControl;
        }
        catch (Exception e)
        {
          string message = string.IsNullOrEmpty(e.Message) ? Properties.Resources.UnknownError : e.Message;
          HandleException(string.Format(Properties.Resources.CreateProfileFailed, message));
        }
      }
      else
      {
        ThreadInvoker invoker = new ThreadInvoker();
        string message = Properties.Resources.OpeningProfile;
        // Loading runs on a background thread behind a busy modal. Because this delegate catches
        // its own exceptions, RunInBGThread's error box is never reached for them, and
        // HandleException reports them instead.
        invoker.RunInBGThread(message, delegate
        {
          try
          {
            pluginEditorViewModel.EditProfile(path);
            PluginControl = this.pluginEditorControl;
          }
          catch (Exception e)
          {
            string msg = string.IsNullOrEmpty(e.Message) ? Properties.Resources.UnknownError : e.Message;
            HandleException(string.Format(Properties.Resources.OpenFailed, msg));
          }
        });
      }
    }

    private UserControl pluginControl;

    public UserControl PluginControl
    {
      get { return this.pluginControl; }
      set
      {
        this.pluginControl = value;
        this.OnPropertyChanged("PluginControl");
      }
    }

    #endregion


    #region Public Methods

    private PluginEditorViewModel pluginEditorViewModel;
    private PluginEditorView pluginEditorControl;
    private PluginErrorView errorView;
    private RecentFileControlView pluginRecentFiles;

    /// <summary>
    /// Only the editor view holds profile work, so while the recent-files or error view is shown
    /// the result is None without asking the editor.
    /// </summary>
    internal PluginEditorViewModel.SaveResult SaveIfNeeded()
    {
      if (PluginControl is PluginEditorView)
      {
        return pluginEditorViewModel.SaveIfNeeded();
      }
      return PluginEditorViewModel.SaveResult.None;
    }

    internal void Save()
    {
      if(PluginControl is PluginEditorView)
      {
        pluginEditorViewModel.Save();
      }
    }

    internal void SaveAs()
    {
      if (PluginControl is PluginEditorView)
      {
        pluginEditorViewModel.SaveAs();
      }
    }

    public void UpdateRecentFiles()
    {
      // Nothing changes for an invalid plugin or one with no recent-file list, so RecentFiles
      // keeps its earlier contents. The Exists call also prunes missing files from the shared
      // lists before they are read below.
      if (Solution != null && Solution.Valid && Models.RecentFiles.Instance.GetAndUpdateRecentFiles().Exists(s => s.Solution == Solution.SolutionInfo.PluginGuid))
      {
        var visibleFiles = Models.RecentFiles.Instance.RecentFilesList.First(s => s.Solution == Solution.SolutionInfo.PluginGuid).RecentFiles
          .Select(f => new RecentFileViewModel()
          {
            FileName = Path.GetFileName(f.FilePath),
            FilePath = f.FilePath,
            LastSaved = File.GetLastWriteTime(f.FilePath)
          });
        
        List<RecentFileViewModel> sortedFiles = new List<RecentFileViewModel>(visibleFiles);
        // Sorting uses each file's current last write time on disk, not the stored LastSaved, so a
        // file changed by another program moves to the top.
        sortedFiles = sortedFiles.OrderByDescending(f => f.LastSaved).ToList();

        // A view model built earlier around the previous collection does not see this new one;
        // ShowControl builds a new recent-files view model after each update.
        RecentFiles = new ObservableCollection<RecentFileViewModel>(sortedFiles);
      }
    }

    #endregion

    public PluginButtonViewModel(SolutionPlugin solution)
    {
      Solution = solution;
      RecentFiles = new ObservableCollection<RecentFileViewModel>();

      if (Solution.Valid)
      {
        // Recent files are loaded first so that the recent-files view model built below receives
        // the filled collection.
        UpdateRecentFiles();

        // One editor view model and view are made per valid plugin and reused for every profile it
        // opens or creates.
        pluginEditorViewModel = new PluginEditorViewModel(Solution.SolutionInfo.PluginGuid);
        pluginEditorControl = new PluginEditorView() { DataContext = pluginEditorViewModel };

        RecentFilesContorlViewModel vm = new RecentFilesContorlViewModel(RecentFiles);
        vm.OnOpenProfile += OpenProfile;
        pluginRecentFiles = new RecentFileControlView() { DataContext = vm };

        PluginControl = pluginRecentFiles;
      }
      else
      {
        // Invalid plugins get only the error view and their editor and recent-files fields stay
        // null; ShowControl checks Valid, and the save methods only act while the editor view is
        // shown.
        errorView = new PluginErrorView() { DataContext = new PluginErrorViewModel(Solution.ValidationErrorMessage, Solution.Path) };
        PluginControl = errorView;
      }
    }

    public void ShowControl()
    {
      if (Solution.Valid)
      {
        UpdateRecentFiles();
        RecentFilesContorlViewModel vm = new RecentFilesContorlViewModel(RecentFiles);
        vm.OnOpenProfile += x=> OpenProfile(x);
        pluginRecentFiles.DataContext = vm;

        PluginControl = pluginRecentFiles;
      }
    }

    private void HandleException(string msg)
    {
      // Runs on the UI dispatcher because OpenProfile may call this from the background loading
      // thread; the busy modal is hidden before the error box appears.
      InvokeInDispatcher(new Action(() =>
      {
        ViewModelEventAggregator.ShowModal(false, "");
        Intel.SCSUICommons.Controls.MessageBoxView.Error(Properties.Resources.MessageBoxTitle, msg, false);
      }));
    }

    private void InvokeInDispatcher(Action action)
    {
      Application.Current.Dispatcher.Invoke(action);
    }
  }
}
