// Stand-in for the maker's UI library (Intel.SCSUICommons): message boxes over the WPF MessageBox.
using System;
using System.Windows;

namespace Intel.SCSUICommons.Controls
{
    /// <summary>
    /// Modal message boxes. The answer reaches the callback before the call returns:
    /// Yes is true, No is false and Cancel is null.
    /// </summary>
    public static class MessageBoxView
    {
        public static void Error(string message)
        {
            Error(string.Empty, message, false);
        }

        public static void Error(string title, string message, bool topmost)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Error, topmost);
        }

        public static void Warn(string title, string message, bool topmost)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Warning, topmost);
        }

        public static void Ask(string title, string message, Action<bool?> answer, bool topmost)
        {
            answer(ToAnswer(Show(title, message, MessageBoxButton.YesNo, MessageBoxImage.Question, topmost)));
        }

        public static void AskOrCancel(string title, string message, Action<bool?> answer, bool topmost)
        {
            answer(ToAnswer(Show(title, message, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, topmost)));
        }

        private static bool? ToAnswer(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
                return true;
            if (result == MessageBoxResult.No)
                return false;
            return null;
        }

        private static MessageBoxResult Show(string title, string message, MessageBoxButton buttons, MessageBoxImage image, bool topmost)
        {
            return topmost
                ? MessageBox.Show(message, title, buttons, image, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly)
                : MessageBox.Show(message, title, buttons, image);
        }
    }
}
