/*
 * Implements the editor entry points: running the main window as a standalone application, listing
 * loaded plugins, and editing a profile in a modal dialog owned by a native window handle.
 * ApplicationRun loads the recent-files list from recentfiles.xml beside the entry assembly and
 * runs the message loop until the application shuts down. It then saves the list, or deletes the
 * file if nothing is left. ThreadInvoker runs work on background threads. It either waits with a
 * timeout and rethrows the worker's exception, or shows a busy modal and returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;
using System.IO;
using UseEmbeddedAsseblies;
using Intel.SCSUICommons.Controls;
using System.Windows.Interop;

using ProfileEditorCommons;
using ProfileEditorDLL.Models;
using ProfileEditorDLL.ViewModels;
using ProfileEditorDLL.Views;

namespace ProfileEditorDLL
{
  public class ProfileEditor : IProfileEditor
  {
    // it's done this way to make sure it is done once before
    // the first access
    static ProfileEditor()
    {
      // Hooks assembly resolution so that referenced DLLs embedded as resources named "<this
      // namespace>.Resources.<dll name>" are loaded from memory.
      ResourceHelper.UseEmbeddedAssemblies(MethodInfo.GetCurrentMethod().DeclaringType.Namespace);
    }

    #region Properties
    internal static MainView MainWindow
    {
      get
      {
        if(mainWindow == null)
        {
          // Created on first use and kept for the life of the process, on whichever thread first
          // reads this property.
          mainWindow = new MainView();
        }
        return mainWindow;
      }
    }
    #endregion

    #region Methods
    public void ApplicationRun()
    {
      try
      {
        const string RecentFilesFile = "recentfiles.xml";
        string recentFilesFileLocation = Path.Combine(GetEntryAssemblyFolder(), RecentFilesFile);

        if (File.Exists(recentFilesFileLocation))
        {
          using (FileStream fileStream = new FileStream(recentFilesFileLocation, FileMode.Open, FileAccess.Read))
          {
            // Loading replaces the shared RecentFiles instance before any plugin view model reads
            // it.
            RecentFiles.Deserialize(fileStream);
          }
        }

        // Blocks until the application shuts down, so the save below runs only after the window
        // closes.
        new Application().Run(MainWindow);

        MemoryStream stream = RecentFiles.Serialize();
        if (stream == null)
        {
          // File.Delete does nothing when the file is absent, so a run that ends with no recent
          // files and no earlier file raises no error.
          File.Delete(recentFilesFileLocation);
        }
        else
        {
          // FileMode.Create truncates an existing file, so no tail of a longer earlier list
          // remains.
          using (FileStream fileStream = new FileStream(recentFilesFileLocation, FileMode.Create))
          {
            stream.WriteTo(fileStream);
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, whether loading, running the window or saving the list, ends in a plain
        // message box.
        MessageBox.Show(string.IsNullOrEmpty(ex.Message) ? Properties.Resources.UnknownError : ex.Message);
      }
    }

    public ICollection<SolutionPlugin> EnumerateSolutions()
    {
      Plugins.LoadPlugins();

      // GUID and title are copied from the plugin's editor only for valid plugins; invalid ones
      // get a default SolutionFramework but keep their DLL path and error message.
      return Plugins.PluginsList.Select(x => new SolutionPlugin() 
      { 
          SolutionInfo = x.Valid ? new SolutionFramework(){ PluginGuid = x.Editor.Solution.PluginGuid, Title = x.Editor.Solution.Title } : new SolutionFramework(),
          Path = x.DllPath,
          Valid = x.Valid,
          ValidationErrorMessage = x.ValidationErrorMessage,
      }).ToList();
    }

    public XmlDocument EditProfile(Guid solutionGuid, IntPtr ownerHandle)
    {
      PluginEditorWrapperViewModel wrapper = new PluginEditorWrapperViewModel(solutionGuid);
      PluginEditorWrapperView wrapperView = new PluginEditorWrapperView() { DataContext = wrapper };
      // Setting Owner through the interop helper lets a native window handle own this WPF dialog,
      // keeping the dialog above that window.
      WindowInteropHelper helper = new WindowInteropHelper(wrapperView);
      helper.Owner = ownerHandle;
      var dialogResult = wrapperView.ShowDialog();
      wrapperView.Content = null; // to call the unloaded method
      // The wrapper's handler is detached from the static aggregator so that later modal events no
      // longer reach or hold the closed dialog's view model.
      ViewModelEventAggregator.OnShowModal -= wrapper.OnShowModal;
      // Returns the edited profile only when the dialog ended with true; false or a null result
      // gives null.
      return dialogResult.GetValueOrDefault() && dialogResult == true ? wrapper.Profile : null;
    }

    public XmlDocument EditProfile(XmlDocument profile, IntPtr ownerHandle)
    {
      // Same flow as the GUID overload, but the wrapper starts from an existing profile document.
      PluginEditorWrapperViewModel wrapper = new PluginEditorWrapperViewModel(profile);
      PluginEditorWrapperView wrapperView = new PluginEditorWrapperView() { DataContext = wrapper };
      WindowInteropHelper helper = new WindowInteropHelper(wrapperView);
      helper.Owner = ownerHandle;
      var dialogResult = wrapperView.ShowDialog();
      wrapperView.Content = null; // to call the unloaded method
      ViewModelEventAggregator.OnShowModal -= wrapper.OnShowModal;
      return dialogResult.GetValueOrDefault() && dialogResult == true ? wrapper.Profile : null;
    }

    private string GetEntryAssemblyFolder()
    {
      return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
    }
    #endregion

    #region Private Fields
    private static MainView mainWindow;
    #endregion
  }

  internal class ThreadInvoker
  {
    internal void RunWithTimeout(ThreadStart action, int timeOut)
    {
      // Clears any exception left by an earlier run so that an earlier failure is not rethrown.
      this._Exception = null;

      _ExceptionOccured += new ExceptionEventHandler(ThreadInvoker__ExceptionOccured);
      var thread = new Thread(() =>
                              {
                                try
                                {
                                  action();
                                }
                                catch (Exception ex)
                                {
                                  OnExceptionOccured(ex);
                                }
                              });

      thread.IsBackground = true;
      thread.Start();

      // timeOut is in seconds; 30 waits 30000 ms before the worker is aborted and a
      // TimeoutException is thrown.
      if (!thread.Join(timeOut * 1000))
      {
        thread.Abort();
        throw new TimeoutException(Properties.Resources.PluginTimeout);
      }

      // After a timely join, an exception the worker stored through the event is rethrown on the
      // calling thread.
      if (this._Exception != null)
      {
        throw this._Exception;
      }
    }

    void ThreadInvoker__ExceptionOccured(Exception ex)
    {
      this._Exception = ex;
    }

    /// <summary>
    /// Shows a modal with the given text, then starts the work without waiting for it. The modal is
    /// hidden whether the work ends normally or throws; an exception from the work is shown in an
    /// error box.
    /// </summary>
    internal void RunInBGThread(string modalText, ThreadStart action)
    {
      this._Exception = null;

      _ExceptionOccured += new ExceptionEventHandler(ThreadInvoker__ExceptionOccured);
      var thread = new Thread(() =>
      {
        try
        {
          action();
          // The modal is hidden from the worker thread once the work finishes.
          ViewModelEventAggregator.ShowModal(false, "");
        }
        catch (Exception ex)
        {
          ViewModelEventAggregator.ShowModal(false, "");
          OnExceptionOccured(ex);
          // No caller waits for this thread, so the error is shown from here.
          string msg = string.IsNullOrEmpty(ex.Message) ? Properties.Resources.UnknownError : ex.Message;
          Application.Current.Dispatcher.Invoke(new Action(() => MessageBoxView.Error(Properties.Resources.MessageBoxTitle, msg, false)));
        }
      });

      thread.IsBackground = true;
      // The modal is shown before the thread starts, so fast work cannot hide it before it
      // appears.
      ViewModelEventAggregator.ShowModal(true, modalText);
      thread.Start();

      if (this._Exception != null)
      {
        throw this._Exception;
      }
    }

    private delegate void ExceptionEventHandler(Exception ex);

    private event ExceptionEventHandler _ExceptionOccured;

    private Exception _Exception;
    /// <summary>
    /// Raises the private event, whose handler stores the exception in _Exception for the caller to
    /// rethrow.
    /// </summary>
    protected virtual void OnExceptionOccured(Exception ex)
    {
      if (this._ExceptionOccured != null)
      {
        this._ExceptionOccured(ex);
      }
    }
  }
}
