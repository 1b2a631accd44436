/*
 * Attached property that binds a command to a WebBrowser's Navigating event, hooking the event
 * when a command is first set and unhooking it when the command is cleared. The handler fetches
 * the command from the browser raising the event and passes it the event arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ProfileEditorDLL.Views.Behaviors {
    public class NavigatingBehavior {
        public static readonly DependencyProperty NavigatingCommand =
            DependencyProperty.RegisterAttached("Navigating", typeof(ICommand), typeof(NavigatingBehavior), new PropertyMetadata(OnNavigatingChanged));

        public static ICommand GetNavigating(WebBrowser wBrowser) {
            return (ICommand)wBrowser.GetValue(NavigatingCommand);
        }

        public static void SetNavigating(WebBrowser wBrowser, ICommand cmd) {
            wBrowser.SetValue(NavigatingCommand, cmd);
        }

        public static void OnNavigatingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            WebBrowser webBrowser = sender as WebBrowser;
            if (webBrowser == null) return;
            if ((e.OldValue == null) && (e.NewValue != null)) {
                webBrowser.Navigating += new NavigatingCancelEventHandler(executeCommand);
            }
            else if ((e.OldValue != null) && (e.NewValue == null)) {
                webBrowser.Navigating -= new NavigatingCancelEventHandler(executeCommand);
            }
        }

        private static void executeCommand(object sender, NavigatingCancelEventArgs e) {
            UIElement item = (UIElement)sender;
            ICommand cmd = (ICommand)item.GetValue(NavigatingCommand);
            if (cmd.CanExecute(e)) {
                // The command receives the NavigatingCancelEventArgs itself, so setting Cancel on
                // them, as the help view model's command does, stops the navigation.
                cmd.Execute(e);
            }

        }
    }
}
