/*
 * Attached property that binds a command to double-clicks on a ListViewItem. The change callback
 * hooks the item's MouseDoubleClick event when a command is first set and unhooks it when the
 * command is cleared. A shared static handler looks up the current command on the clicked item at
 * each click.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace ProfileEditorDLL.Views.Behaviors {
    public class DoubleClickBehavior {

        public static DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached
            (
            "DoubleClick",
            typeof(ICommand),
            typeof(DoubleClickBehavior),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DoubleClickChanged))
            );

        public static void SetDoubleClick(DependencyObject pTargetObject, ICommand pValueToSet) {
            pTargetObject.SetValue(DoubleClickCommandProperty, pValueToSet);
        }

        public static ICommand GetDoubleClick(DependencyObject pTargetObject) {
            return (ICommand)pTargetObject.GetValue(DoubleClickCommandProperty);
        }

        private static void DoubleClickChanged(DependencyObject pTargetObject, DependencyPropertyChangedEventArgs e) {
            ListViewItem item = pTargetObject as ListViewItem;
            if (item != null) {
                if ((e.OldValue == null) && (e.NewValue != null)) {
                    item.MouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);
                }
                else if ((e.OldValue != null) && (e.NewValue == null)) {
                    // Removal works with a new delegate because delegates to the same static
                    // method compare equal; replacing one command with another keeps the existing
                    // hook.
                    item.MouseDoubleClick -= new MouseButtonEventHandler(item_MouseDoubleClick);
                }
            }
        }

        private static void item_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            UIElement item = (UIElement)sender;
            ICommand cmd = (ICommand)item.GetValue(DoubleClickCommandProperty);
            if (cmd.CanExecute(item)) {
                // CanExecute is asked with the item as its parameter, but the command runs with a
                // null parameter.
                cmd.Execute(null);
            }
        }
    }
}
