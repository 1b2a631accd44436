/*
 * Attached property that lets a binding close a window with a dialog result.
 */
using System.Windows;

namespace ProfileEditorDLL.Views.Behaviors {
    public class DialogResultBehavior {
        public static DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogResultBehavior), new PropertyMetadata(OnDialogResultChanged));

        public static void OnDialogResultChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var wnd = obj as Window;
            // Null is ignored, so resetting the property does not close the window; setting
            // DialogResult requires the window to have been opened with ShowDialog.
            if ((wnd != null) && (e.NewValue != null)) {
                wnd.DialogResult = (bool?)e.NewValue;
                wnd.Close();
            }
        }

        public static void SetDialogResult(Window target, bool? value) {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
