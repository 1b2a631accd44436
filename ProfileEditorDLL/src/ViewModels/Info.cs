/*
 * Shows an information text with a title in a modal dialog owned by the active window. Any failure
 * is reported in an error box that uses the same help-failure message format as Help.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Intel.SCSUICommons;

namespace ProfileEditorDLL.ViewModels
{
    class Info
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        internal static void ShowInfo(string info, string title)
        {
            try
            {
                PluginInfoViewModel vm = new PluginInfoViewModel(info, title);
                var view = new Views.PluginInfoView() { DataContext = vm };
                WindowInteropHelper helper = new WindowInteropHelper(view);
                // Ownership by the active window keeps the dialog above it while ShowDialog blocks
                // until the dialog closes.
                helper.Owner = GetActiveWindow();
                view.ShowDialog();
            }
            catch (Exception inner)
            {
                string msg = string.IsNullOrEmpty(inner.Message) ? Properties.Resources.UnknownError : inner.Message;
                Intel.SCSUICommons.Controls.MessageBoxView.Error(Properties.Resources.MessageBoxTitle, string.Format(Properties.Resources.HelpFailed, msg), false);
            }
        }
    }
}
