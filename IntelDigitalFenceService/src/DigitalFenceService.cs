/*
 * Runs as a Windows service. On start it builds the configuration provider, the wireless network
 * reader and the zone engine, then connects them to two UI-facing pieces: a watcher that polls the
 * connected wireless network and a communication wrapper opened for the UI. Configuration changes
 * raised by the provider are passed to DefaultUIService and logged. OnStop undoes OnStart's
 * subscription, timer and wrapper, so it expects every field that OnStart sets to be in place.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Intel.DigitalFence;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// The Digital Fence Windows service: serves the UI over a named pipe and tells it of
    /// configuration and connection changes.
    /// </summary>
    public class DigitalFenceService : ServiceBase
    {
        private const string COMPANY_NAME = "Intel";
        private const string PRODUCT_NAME = "Digital Fence";
        /// <summary>
        /// Passed to ConnectionWatcher.Start as both the first delay and the interval, so the first
        /// check runs five seconds after start and then every five seconds.
        /// </summary>
        private const int CONNECTION_CHECK_MILLISECONDS = 5000;

        private ConfigurationProvider configurationProvider;
        private ConnectionWatcher connectionWatcher;
        private UICommunicationServiceWrapper communicationWrapper;

        public DigitalFenceService()
        {
            ServiceName = "IntelDigitalFenceService";
        }

        public static void Main()
        {
            ServiceBase.Run(new DigitalFenceService());
        }

        protected override void OnStart(string[] args)
        {
            // This one provider and one network reader are shared by the zone engine, the UI
            // service and the communication wrapper, so all of them see the same configuration.
            configurationProvider = new ConfigurationProvider(new RegistryConfigurationSource(COMPANY_NAME, PRODUCT_NAME));
            INetwork network = new Network();
            ZoneEngine zoneEngine = new ZoneEngine(configurationProvider, network);

            configurationProvider.ConfigurationChanged += OnConfigurationChanged;
            var uiService = new DefaultUIService(configurationProvider, network, zoneEngine);
            // The watcher reads the network once in its constructor, so a network that is already
            // connected at start is not reported as a change.
            connectionWatcher = new ConnectionWatcher(uiService.GetConnectedWirelessNetwork, DefaultUIService.NotifyConnectionChange);
            connectionWatcher.Start(CONNECTION_CHECK_MILLISECONDS);

            communicationWrapper = new UICommunicationServiceWrapper(configurationProvider, network, zoneEngine);
            communicationWrapper.Open();
            Logger.WriteInformationToEventViewer("Digital Fence service started.");
        }

        protected override void OnStop()
        {
            // Unsubscribed first, so a configuration change that arrives while the watcher and
            // wrapper are shutting down no longer notifies the UI.
            configurationProvider.ConfigurationChanged -= OnConfigurationChanged;
            connectionWatcher.Stop();
            communicationWrapper.Close();
            Logger.WriteInformationToEventViewer("Digital Fence service stopped.");
        }

        private static void OnConfigurationChanged(object sender, EventArgs e)
        {
            DefaultUIService.NotifyConfigurationChanged();
            Logger.WriteInformationToEventViewer("Digital Fence configuration changed.", (int)EventLogEvents.ConfigurationChangedSuccessfully);
        }
    }

    /// <summary>
    /// Looks at the connected wireless network and reports it when it changed since the last look.
    /// </summary>
    class ConnectionWatcher
    {
        private readonly Func<WirelessData> currentNetwork;
        private readonly Action<WirelessData> onChange;
        private readonly WirelessDataComparer comparer = new WirelessDataComparer();
        /// <summary>
        /// The network seen by the last check, or by the constructor before the first check; each
        /// new reading is judged against it with WirelessDataComparer.
        /// </summary>
        private WirelessData lastNetwork;
        private Timer timer;

        /// <param name="currentNetwork">the connected network, never throwing (DefaultUIService.GetConnectedWirelessNetwork)</param>
        public ConnectionWatcher(Func<WirelessData> currentNetwork, Action<WirelessData> onChange)
        {
            this.currentNetwork = currentNetwork;
            this.onChange = onChange;
            this.lastNetwork = currentNetwork();
        }

        public void Start(int periodMilliseconds)
        {
            // The timer calls Check on a thread-pool thread; the state argument is not used.
            timer = new Timer(state => Check(), null, periodMilliseconds, periodMilliseconds);
        }

        public void Stop()
        {
            timer.Dispose();
        }

        public void Check()
        {
            // Example: the last check saw network A, and B is now connected. If the comparer
            // treats A and B as different, lastNetwork becomes B and onChange(B) runs once; later
            // checks that still see B do nothing.
            WirelessData current = currentNetwork();
            if (!comparer.Equals(current, lastNetwork))
            {
                // Stored before onChange runs, so a callback that throws is logged and is not
                // retried for the same network.
                lastNetwork = current;
                try
                {
                    onChange(current);
                }
                catch (Exception e)
                {
                    Logger.WriteErrorToEventViewer(e.ToString());
                }
            }
        }
    }
}
