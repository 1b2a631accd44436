/*
 * Shows help for a link. Help files are first extracted from this assembly's resources into a temp
 * cache folder. Non-file links open in the default browser, and file links appear in a single
 * reusable help window. The window reference is cleared when the window unloads, so the next call
 * opens a fresh window. Any failure is reported in an error box rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Intel.SCSUICommons;

namespace ProfileEditorDLL.ViewModels
{
    class Help
    {
        /// <summary>
        /// Extraction target under the user's temp folder, such as &lt;temp
        /// path&gt;\SCSProfileEditor\Help.
        /// </summary>
        static string _HelpCacheFolder = Path.Combine(Path.GetTempPath(), "SCSProfileEditor\\Help");
        static object mutex = new object();
        private static Views.PluginHelpView helpWindow;
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        internal static void ShowHelp(Uri link, string title)
        {
            try
            {
                // Extraction runs on every call, web links included, before the link type is
                // checked.
                Intel.SCSUICommons.Utils.ExtractHelpFiles(_HelpCacheFolder, Assembly.GetExecutingAssembly());
                if (!link.IsFile)
                {
                    // launch the browser
                    Process.Start(link.AbsoluteUri);
                    return;
                }
                // validate that file exist
                ValidateLink(link);
                // create the viewmodel
                var vm = new PluginHelpViewModel(link, title);
                // let's open a new window
                lock (mutex)
                {
                    if (helpWindow == null)
                    {
                        // create new window if not opened
                        helpWindow = new Views.PluginHelpView() { DataContext = vm };
                        // Removing before adding keeps exactly one Unloaded handler on the window.
                        helpWindow.Unloaded -= helpWindow_Unloaded;
                        helpWindow.Unloaded += helpWindow_Unloaded;
                        helpWindow.ShowInTaskbar = true;
                        WindowInteropHelper helper = new WindowInteropHelper(helpWindow);
                        // Whichever window is active at this moment becomes the owner, so help
                        // stays above it.
                        helper.Owner = GetActiveWindow();
                        helpWindow.Show();
                    }
                    else
                    {
                        // use the existing window
                        helpWindow.DataContext = null;
                        helpWindow.DataContext = vm;
                        // A minimized window is restored before Activate so that the new content
                        // is visible.
                        if (helpWindow.WindowState == WindowState.Minimized)
                        {
                            helpWindow.WindowState = WindowState.Normal;
                        }
                        helpWindow.Activate();
                    }
                }
            }
            catch (Exception inner)
            {
                string msg = string.IsNullOrEmpty(inner.Message) ? Properties.Resources.UnknownError : inner.Message;
                Intel.SCSUICommons.Controls.MessageBoxView.Error(Properties.Resources.MessageBoxTitle, string.Format(Properties.Resources.HelpFailed, msg), false);
            }
        }

        internal static void ValidateLink(Uri link)
        {
            // Web links always pass; a file link fails when nothing exists at the text the Uri was
            // built from, for example a path to a deleted page.
            if (link.IsFile && !File.Exists(link.OriginalString))
            {
                throw new Exception(Properties.Resources.InvalidHelp);
            }
        }

        static void helpWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the reference makes the next ShowHelp create a new window instead of
            // reusing this unloaded one.
            helpWindow = null;
        }
    }
}
