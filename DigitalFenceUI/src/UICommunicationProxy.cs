/*
 * Client side of a duplex WCF channel to the service's named pipe. The constructor captures the
 * creating thread's synchronization context, opens the channel with this object as the callback
 * target, then subscribes to notifications; a failure at either step throws. Each request passes
 * through Call, which maps service faults to ServiceException and channel, timeout and disposal
 * errors to UIChannelException. Service callbacks arrive on a WCF thread, because
 * UseSynchronizationContext is false. They are posted to the captured context before the events
 * are raised, so handlers created on the UI thread can touch controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Intel.DigitalFence;

namespace Intel.DigitalFenceUI
{
    public delegate void CurrentConnectionChangedHandler(object sender, EventArgs e);

    public delegate void ConfigurationChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// The channel to the service could not be opened or broke.
    /// </summary>
    public class UIChannelException : Exception
    {
        public UIChannelException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The service reported a failure.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Client of the Digital Fence service over its named pipe. It subscribes to the service's
    /// notifications when created and raises them on the thread that created it.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class UICommunicationProxy : IUICallback
    {
        private const string URI_NET_PIPE = "net.pipe://localhost/v1/IntelDigitalFence/UICommunicationPipe";
        /// <summary>
        /// Used only as the buffer pool size. Buffer and received message size are capped at 1 MB,
        /// so the channel rejects a larger reply and Call reports it as UIChannelException.
        /// </summary>
        private const int MAX_SIZE_100_MB = 100 * 1024 * 1024;
        private const int RESTRICTED_SIZE_1_MB = 1 * 1024 * 1024;

        /// <summary>
        /// Captured once in the constructor; both events are raised through it.
        /// </summary>
        private readonly SynchronizationContext uiContext;
        private readonly IUIService service;

        public event CurrentConnectionChangedHandler CurrentConnectionChanged;
        public event ConfigurationChangedHandler ConfigurationChanged;

        /// <exception cref="UIChannelException">The channel could not be opened.</exception>
        /// <exception cref="ServiceException">The service refused the subscription.</exception>
        public UICommunicationProxy()
        {
            // When the object is created on a thread with no context, a plain
            // SynchronizationContext posts to the thread pool, and the events will not arrive on a
            // UI thread.
            uiContext = SynchronizationContext.Current ?? new SynchronizationContext();
            try
            {
                // The same binding as the service's endpoint.
                var binding = new NetNamedPipeBinding
                {
                    ReceiveTimeout = TimeSpan.MaxValue,
                    SendTimeout = TimeSpan.MaxValue,
                    OpenTimeout = TimeSpan.MaxValue,
                    CloseTimeout = TimeSpan.MaxValue,
                    HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                    TransferMode = TransferMode.Buffered,
                    MaxBufferSize = RESTRICTED_SIZE_1_MB,
                    MaxBufferPoolSize = MAX_SIZE_100_MB,
                    MaxReceivedMessageSize = RESTRICTED_SIZE_1_MB
                };
                // InstanceContext(this) makes this object the receiver of the service's
                // IUICallback calls. The binding above uses TimeSpan.MaxValue timeouts, so a
                // stalled service makes calls wait without limit.
                var factory = new DuplexChannelFactory<IUIService>(new InstanceContext(this), binding, new EndpointAddress(URI_NET_PIPE));
                service = factory.CreateChannel();
                ((ICommunicationObject)service).Open();
            }
            catch (Exception e)
            {
                // Any failure while building or opening the channel, such as the pipe not being
                // there, becomes UIChannelException with the original as the inner exception.
                throw new UIChannelException(e.Message, e);
            }

            // Subscribe runs through Call, so transport errors are already mapped; only an
            // explicit false answer reaches the ServiceException below, which has no inner
            // exception.
            if (!Call(s => s.Subscribe()))
            {
                throw new ServiceException("The service refused the subscription.", null);
            }
        }

        public List<EventLogEntry> GetEventsHistory() { return Call(s => s.GetEventsHistory()); }

        public ConfigurationData GetConfigurationData() { return Call(s => s.GetConfigurationData()); }

        public List<WirelessData> GetHomeWirelessNetwork() { return Call(s => s.GetHomeWirelessNetwork()); }

        public DigitalFenceErrorCode AddHomeWirelessNetwork(WirelessData network) { return Call(s => s.AddHomeWirelessNetwork(network)); }

        public DigitalFenceErrorCode RemoveHomeWirelessNetwork(WirelessData network) { return Call(s => s.RemoveHomeWirelessNetwork(network)); }

        public WirelessData GetConnectedWirelessNetwork() { return Call(s => s.GetConnectedWirelessNetwork()); }

        public bool IsCurrentNetworkAWorkNetwork() { return Call(s => s.IsCurrentNetworkAWorkNetwork()); }

        public bool IsHomeZoneDetectionEnabled() { return Call(s => s.IsHomeZoneDetectionEnabled()); }

        public bool IsInSafeZone() { return Call(s => s.IsInSafeZone()); }

        /// <summary>
        /// The network passed in by the service is not forwarded. Subscribers must ask
        /// GetConnectedWirelessNetwork for the current state.
        /// </summary>
        public void OnConnectionChanged(WirelessData wlanNetwork)
        {
            // Post is asynchronous: the callback returns to the service without waiting for the UI
            // handlers to run.
            uiContext.Post(state =>
            {
                // Copying the delegate first avoids a race with a handler unsubscribing between
                // the null check and the call.
                CurrentConnectionChangedHandler handler = CurrentConnectionChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }, null);
        }

        public void OnConfigurationChanged()
        {
            uiContext.Post(state =>
            {
                ConfigurationChangedHandler handler = ConfigurationChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }, null);
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so it must be caught first, or
        /// service faults would be reported as channel failures. Exceptions of any other type pass
        /// through unchanged.
        /// </summary>
        private T Call<T>(Func<IUIService, T> call)
        {
            try
            {
                return call(service);
            }
            catch (FaultException e)
            {
                throw new ServiceException(e.Message, e);
            }
            catch (CommunicationException e)
            {
                throw new UIChannelException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new UIChannelException(e.Message, e);
            }
            catch (ObjectDisposedException e)
            {
                throw new UIChannelException(e.Message, e);
            }
        }
    }
}
