/*
 * Attached property that lets a bound Uri drive a WebBrowser: setting it on a browser navigates
 * there, which is how a view model's CurrentUri can steer the displayed page.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ProfileEditorDLL.Views.Behaviors {
    public class CurrentUriBehavior {
        public static readonly DependencyProperty CurrentUriProperty =
            DependencyProperty.RegisterAttached("CurrentUri", typeof(Uri), typeof(CurrentUriBehavior), new PropertyMetadata(OnPropertyChanged));

        public static Uri GetCurrentUri(System.Windows.Controls.WebBrowser wBrowser) {
            return (Uri)wBrowser.GetValue(CurrentUriProperty);
        }

        public static void SetCurrentUri(System.Windows.Controls.WebBrowser wBrowser, Uri url) {
            wBrowser.SetValue(CurrentUriProperty, url);
        }


        public static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            WebBrowser webBrowser = sender as WebBrowser;
            // The else belongs to the inner if: a sender that is not a WebBrowser is ignored, and
            // an unchanged Uri refreshes the page instead of navigating.
            if (webBrowser != null)
                if ( (Uri)e.NewValue != (Uri)e.OldValue )
                    webBrowser.Navigate((Uri)e.NewValue);
                else
                    webBrowser.Refresh();
        }
    }
}
