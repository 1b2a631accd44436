/*
 * Shows the home wireless networks and the state of the connected network, all read through the
 * proxy field. The user can add the connected network as a home network or remove the selected
 * one. Every proxy use runs inside Call, which turns any exception into an error message box, so a
 * failed call leaves the controls as they were. Add and remove results go to Report, which
 * refreshes the list and the current state on success. The refresh methods are public, so the
 * owner decides when to call them, for example from the proxy's events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Intel.DigitalFence;
using Intel.DigitalFenceUI.Properties;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Interaction logic for HomeNetworkControl.xaml: the home networks and the connected network.
    /// </summary>
    public partial class HomeNetworkControl : UserControl
    {
        /// <summary>
        /// Must be set by the owner before any refresh or click. While it is null, every action
        /// fails inside Call and shows the generic error message.
        /// </summary>
        public UICommunicationProxy proxy;

        public HomeNetworkControl()
        {
            InitializeComponent();
        }

        public void RefreshWirelessList()
        {
            Call(() =>
            {
                homeNetworks.ItemsSource = proxy.GetHomeWirelessNetwork();
                // The add and remove buttons are enabled only while the service reports home zone
                // detection as on, and they are refreshed together with the list.
                bool homeZone = proxy.IsHomeZoneDetectionEnabled();
                addButton.IsEnabled = homeZone;
                removeButton.IsEnabled = homeZone;
            });
        }

        public void RefreshCurrentWireless()
        {
            Call(() =>
            {
                WirelessData connected = proxy.GetConnectedWirelessNetwork();
                var converter = new BoolToStateConverter();
                // A null or empty SSID counts as no connection. Otherwise the text reads as the
                // profile name followed by the SSID in parentheses.
                connectedNetwork.Text = string.IsNullOrEmpty(connected.SSID)
                    ? Properties.Resources.NotConnected : connected.Name + " (" + connected.SSID + ")";
                // The converter is called directly, with no parameter or culture, to turn each
                // boolean answer into display text.
                workNetwork.Text = (string)converter.Convert(proxy.IsCurrentNetworkAWorkNetwork(), typeof(string), null, null);
                safeZone.Text = (string)converter.Convert(proxy.IsInSafeZone(), typeof(string), null, null);
            });
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Always adds whatever network is connected at the moment of the click, not the
            // selected item.
            Call(() => Report(proxy.AddHomeWirelessNetwork(proxy.GetConnectedWirelessNetwork())));
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = homeNetworks.SelectedItem as WirelessData;
            // With nothing selected, or a selection that is not a WirelessData, the click does
            // nothing and no message is shown.
            if (selected != null)
            {
                Call(() => Report(proxy.RemoveHomeWirelessNetwork(selected)));
            }
        }

        /// <summary>
        /// Shows the localized message of a refusal, and the new list after a success.
        /// </summary>
        private void Report(DigitalFenceErrorCode result)
        {
            switch (result)
            {
                case DigitalFenceErrorCode.ERROR_SUCCESS:
                    RefreshWirelessList();
                    RefreshCurrentWireless();
                    return;
                case DigitalFenceErrorCode.ERROR_IN_BLACKLIST:
                    ShowError(Properties.Resources.ErrorInBlacklist);
                    return;
                case DigitalFenceErrorCode.ERROR_INVALID_SECURITY:
                    ShowError(Properties.Resources.ErrorInvalidSecurity);
                    return;
                // Any other code, including a failure code not listed here, is reported as the
                // no-network message.
                default:
                    ShowError(Properties.Resources.ErrorNoNetwork);
                    return;
            }
        }

        /// <summary>
        /// Report is called from inside Call and itself triggers refreshes that use Call again. An
        /// error during a refresh therefore shows its own message, and the outer call still
        /// completes. The specific exceptions are caught before Exception so that each gets its own
        /// message.
        /// </summary>
        private void Call(Action action)
        {
            try
            {
                action();
            }
            catch (UIChannelException)
            {
                ShowError(Properties.Resources.ErrorMessageChannel);
            }
            catch (ServiceException)
            {
                ShowError(Properties.Resources.ErrorMessageService);
            }
            catch (Exception)
            {
                ShowError(Properties.Resources.ErrorMessageGeneric);
            }
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
