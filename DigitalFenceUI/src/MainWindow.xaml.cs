/*
 * Main window of the UI. It sets its culture, opens a UICommunicationProxy to the service and, if
 * the proxy was created, starts watching the Application event log. Proxy events and matching log
 * records trigger refreshes of the network control, the configuration panel and the log grid, and
 * each refresh pulls fresh data from the same proxy. Event-log callbacks arrive off the UI thread
 * and are passed to it through the Dispatcher. A channel, service or other failure during a
 * refresh shows a localized error box and closes the window.
 */
using Intel.DigitalFence;
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.Eventing.Reader;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Threading;
using System.Collections.Concurrent;
using Intel.DigitalFenceUI.Properties;
using System.Globalization;
using System.Threading;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private const string EVENT_LOG_NAME = "Application";
        private const string EVENT_LOG_SOURCE = "Intel® Enterprise Digital Fence";
        private const string EVENT_VIEWER = @"eventvwr";
        /// <summary>
        /// Shared with networkControl in OpenCommunicationChannel; every refresh method reads from
        /// it.
        /// </summary>
        private UICommunicationProxy proxy;
        private DefaultTraceListener defaultListener;
        private EventLogWatcher eventLogWatcher;

        /// <summary>
        /// Subscribes to Application-log records from this product's source that carry the
        /// ConfigurationChangedSuccessfully event ID; any failure to set up the watcher is ignored,
        /// leaving the log grid to refresh only on tab focus.
        /// </summary>
        private void StartEventLogWatcher()
        {
            try
            {
                // The XPath filter keeps only records whose provider name equals the source
                // exactly and whose EventID is the numeric value of the enum member.
                string queryString = String.Format("*[System[Provider[@Name='{0}'] and (EventID={1})]]",
                            EVENT_LOG_SOURCE, (int)EventLogEvents.ConfigurationChangedSuccessfully);

                EventLogQuery query = new EventLogQuery(EVENT_LOG_NAME, PathType.LogName, queryString);
                eventLogWatcher = new EventLogWatcher(query);

                eventLogWatcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(EventRead);
                // No callbacks are raised until Enabled is set, so the handler is attached first
                // to avoid missing a record.
                eventLogWatcher.Enabled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called by EventLogWatcher on a thread other than the UI thread, so it must not touch
        /// controls directly.
        /// </summary>
        private void EventRead(object sender, EventRecordWrittenEventArgs arg)
        {
            try
            {
                // Ignore other events that might be processed by our app.
                if (arg.EventRecord != null &&
                    arg.EventRecord.ProviderName.Contains(EVENT_LOG_SOURCE) && 
                    arg.EventRecord.Level == (byte) StandardEventLevel.Informational)
                {
                    // The refresh and its error handling run on the UI thread.
                    Dispatcher.BeginInvoke(new Action(RefreshLogsList));
                }
            }
            catch (Exception) { }
        }

        private void SetCulture()
        {
            // An empty or missing locale setting falls back to "en".
            string culture = Settings.Default.locale;
            if (string.IsNullOrEmpty(culture))
            {
                culture = "en";
            }

            // Only the UI culture changes, which selects the localized resource strings; number
            // and date formatting follow CurrentCulture and stay as they were.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
        }

        private void ShowErrorAndClose(string message, Exception e)
        {
            // The exception argument is not shown to the user; only the localized message appears,
            // with the error icon.
            MessageBox.Show(message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            this.Close();
        }

        /// <summary>
        /// Calls to this method are compiled away unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        void StartLogSystem()
        {
            // Removes the first registered listener and adds a new DefaultTraceListener that also
            // writes to a file beside the executable, e.g. "X.exe" gives "X.exe.log".
            Trace.Listeners.RemoveAt(0);
            defaultListener = new DefaultTraceListener();
            Trace.Listeners.Add(defaultListener);
            defaultListener.LogFileName = Assembly.GetExecutingAssembly().Location + ".log";
        }

        /// <summary>
        /// A connection change only affects which network is current, so the wireless list itself
        /// is not reloaded.
        /// </summary>
        private void OnConnectionChanged(object sender, EventArgs e)
        {
            networkControl.RefreshCurrentWireless();
        }

        /// <summary>
        /// A configuration change can alter both the allowed networks and the current one, so all
        /// three views reload.
        /// </summary>
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
            networkControl.RefreshWirelessList();
            networkControl.RefreshCurrentWireless();
        }

        /// <summary>
        /// Any failure here shows the matching localized message and closes the window; proxy stays
        /// null only if the UICommunicationProxy constructor itself threw.
        /// </summary>
        private void OpenCommunicationChannel()
        {
            try
            {
                proxy = new UICommunicationProxy();
                proxy.CurrentConnectionChanged += new CurrentConnectionChangedHandler(OnConnectionChanged);
                proxy.ConfigurationChanged += new ConfigurationChangedHandler(OnConfigurationChanged);
                // networkControl gets the same proxy instance, so its refreshes use the same
                // channel.
                networkControl.proxy = proxy;
            }
            catch (UIChannelException e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageChannel, e);
            }
            catch (ServiceException e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageService, e);
            }
            catch (Exception e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageGeneric, e);
            }
        }

        public MainWindow()
        {
          // Runs before InitializeComponent so that resource lookups made while the XAML loads
          // already use the chosen culture.
          SetCulture();

          InitializeComponent();
          this.MouseLeftButtonDown += delegate {
              // Lets the borderless window be dragged from any point; DragMove throws if the left
              // button is no longer pressed, and that exception is ignored.
              try
              {
                  DragMove();
              }
              catch (Exception) { }
          };
          OpenCommunicationChannel();
          // The log watcher only refreshes through the proxy, so it is not started when the
          // channel could not be opened.
          if (proxy != null)
          {
              StartEventLogWatcher();
          }
        }

        /// <summary>
        /// Calls to this method are compiled away unless DEBUG is defined; the tab it adds shares
        /// the window's proxy.
        /// </summary>
        [Conditional("DEBUG")]
        void AddDebugTab()
        {
            TabItem tabDebugOptions = new TabItem();
            tabDebugOptions.Header = "Debug Options";
            tabDebugOptions.Style = Resources["Tabs"] as Style;
            DebugControl debugControl = new DebugControl();
            debugControl.proxy = proxy;
            tabDebugOptions.Content = debugControl;

            tabControl.Items.Add(tabDebugOptions);
        }

        void WindowLoaded(object sender, RoutedEventArgs evt)
        {
            tabNetwork.Focus();
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The watcher's thread would otherwise keep calling into the closed window.
            if (eventLogWatcher != null)
            {
                // Disabling first stops further callbacks before the watcher is disposed.
                eventLogWatcher.Enabled = false;
                eventLogWatcher.Dispose();
            }
        }

        private void ViewEventHistory_Click(object sender, RoutedEventArgs e)
        {
            // Starts Windows Event Viewer by executable name; a failure to launch it is ignored.
            ProcessStartInfo start = new ProcessStartInfo(EVENT_VIEWER);
            try
            {
                Process.Start(start);
            }
            catch (Exception) { }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageDialog dialog = new MessageDialog();
            // Setting Owner ties the modal dialog to this window; ShowDialog blocks until it is
            // closed.
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Static, so these first-time flags are shared by every MainWindow instance in the
        /// process.
        /// </summary>
        static bool FirstTimeTabNetwork = true;
        static bool FirstTimeTabLog = true;
        static bool FirstTimeTabConfig = true;

        private void tabConfiguration_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from controls inside the tab, so after the first load a refresh
            // happens only when the TabItem itself took focus. Example: clicking a grid row raises
            // GotFocus with the grid as source and does not reload, while clicking the tab header
            // does.
            if (FirstTimeTabConfig || e.OriginalSource.GetType() == typeof(TabItem))
            {
                FirstTimeTabConfig = false;
                RefreshConfiguration();
            }
        }

        private void tabLogs_GotFocus(object sender, RoutedEventArgs e)
        {
            if (FirstTimeTabLog || e.OriginalSource.GetType() == typeof(TabItem))
            {
                FirstTimeTabLog = false;
                RefreshLogsList();
            }
        }

        private void tabNetwork_GotFocus(object sender, RoutedEventArgs e)
        {
            if (FirstTimeTabNetwork || e.OriginalSource.GetType() == typeof(TabItem))
            {
                FirstTimeTabNetwork = false;
                networkControl.RefreshWirelessList();
                networkControl.RefreshCurrentWireless();
            }
        }

        /// <summary>
        /// Replaces the grid's DataContext with the event history returned by the proxy.
        /// </summary>
        private void RefreshLogsList()
        {
            try
            {
                // Runs on the UI thread: EventRead dispatches it from the watcher's thread.
                dataGridLogs.DataContext = proxy.GetEventsHistory();
            }
            catch (UIChannelException e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageChannel, e);
            }
            catch (ServiceException e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageService, e);
            }
            catch (Exception e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageGeneric, e);
            }
        }

        private void RefreshConfiguration()
        {
            try
            {
                // Rebinds the whole configuration panel to a new data object from the proxy.
                configurationControl.DataContext = proxy.GetConfigurationData();
            }
            catch (UIChannelException e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageChannel, e);
            }
            catch (ServiceException e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageService, e);
            }
            catch (Exception e)
            {
                ShowErrorAndClose(Properties.Resources.ErrorMessageGeneric, e);
            }
        }

    }
}
