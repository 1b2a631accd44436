/*
 * Hosts DefaultUIService on a local named pipe and gives every service object the same
 * ConfigurationProvider, INetwork and ZoneEngine. UICommunicationServiceWrapper builds the binding
 * and the host. When the host opens, OnOpening adds UICommunicationBehavior, whose
 * ApplyDispatchBehavior installs a UICommunicationInstanceProvider on every endpoint. That
 * provider constructs each DefaultUIService with the three dependencies, which are handed down
 * through each constructor in turn.
 */
using System.ServiceModel.Dispatcher;
using Intel.DigitalFence;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;
using System;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// Replaces WCF's default creation of the service object, which needs a parameterless
    /// constructor that DefaultUIService does not have.
    /// </summary>
    public class UICommunicationInstanceProvider : IInstanceProvider
    {
        private ConfigurationProvider configurationProvider;
        private INetwork networkLib;
        private ZoneEngine zoneEngineLib;

        public UICommunicationInstanceProvider(ConfigurationProvider provider, INetwork network, ZoneEngine zoneEngine)
        {
            this.configurationProvider = provider;
            this.networkLib = network;
            this.zoneEngineLib = zoneEngine;
        }

        /// <summary>
        /// Left empty, so the shared dependencies are not disposed along with any service object.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return new DefaultUIService(configurationProvider, networkLib, zoneEngineLib);
        }

        /// <summary>
        /// No message is needed to build an instance, so null is passed.
        /// </summary>
        public object GetInstance(InstanceContext instanceContext)
        {
            return this.GetInstance(instanceContext, null);
        }
    }

    public class UICommunicationBehavior : IServiceBehavior
    {
        private ConfigurationProvider configurationProvider;
        private INetwork networkLib;
        private ZoneEngine zoneEngineLib;

        public UICommunicationBehavior(ConfigurationProvider provider, INetwork network, ZoneEngine zoneEngine)
        {
            this.configurationProvider = provider;
            this.networkLib = network;
            this.zoneEngineLib = zoneEngine;
        }

        /// <summary>
        /// Runs while the host opens, once the dispatchers exist. Dispatchers that are not
        /// ChannelDispatcher are skipped by the cast.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase baseDispatcher in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = baseDispatcher as ChannelDispatcher;
                if (dispatcher != null)
                {
                    foreach (EndpointDispatcher endpointDispatcher in dispatcher.Endpoints)
                    {
                        // Each endpoint gets its own provider, but all providers share the same
                        // three dependencies.
                        endpointDispatcher.DispatchRuntime.InstanceProvider = new UICommunicationInstanceProvider(this.configurationProvider, this.networkLib, this.zoneEngineLib);
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription,
            ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints,
            BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    public class UICommunicationServiceHost : ServiceHost
    {
        private ConfigurationProvider configurationProvider = null;
        private INetwork networkLib = null;
        private ZoneEngine zoneEngineLib = null;

        /// <summary>
        /// This constructor leaves the three dependencies null, so service objects built through
        /// this host receive nulls.
        /// </summary>
        public UICommunicationServiceHost()
            : base()
        {
        }
 
        public UICommunicationServiceHost(Type serviceType, ConfigurationProvider provider, INetwork network, ZoneEngine zoneEngine, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            this.configurationProvider = provider;
            this.networkLib = network;
            this.zoneEngineLib = zoneEngine;
        }

        /// <summary>
        /// The behavior is added before base.OnOpening so it is already in the description when the
        /// dispatch runtime is built and ApplyDispatchBehavior runs.
        /// </summary>
        protected override void OnOpening()
        {
            Description.Behaviors.Add(new UICommunicationBehavior(this.configurationProvider, this.networkLib, this.zoneEngineLib));

            base.OnOpening();
        }
    }

    public class UICommunicationServiceWrapper
    {
        /// <summary>
        /// Base address of the pipe. The relative endpoint address ENDPOINT_NET_PIPE is appended to
        /// it.
        /// </summary>
        private const string URI_NET_PIPE = "net.pipe://localhost/v1/IntelDigitalFence";
        private const string ENDPOINT_NET_PIPE = "UICommunicationPipe";
        /// <summary>
        /// 100 * 1024 * 1024 is 104,857,600 bytes, and the 1 MB limit below is 1,048,576 bytes.
        /// </summary>
        private const int MAX_SIZE_100_MB = 100 * 1024 * 1024;
        private const int RESTRICTED_SIZE_1_MB = 1 * 1024 * 1024;

        private UICommunicationServiceHost serviceHost;

        public UICommunicationServiceWrapper(ConfigurationProvider provider, INetwork network, ZoneEngine zoneEngine)
        {
            // Create NetNamedPipeBinding.
            //  https://msdn.microsoft.com/en-us/library/ms731225.aspx
            NetNamedPipeBinding netNamedPipeBinding = new NetNamedPipeBinding();

            // Set Binding's Properties.
            netNamedPipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
            // Together with ReceiveTimeout, these timeouts never expire, so an idle UI session and
            // its callback channel stay open and calls never time out.
            netNamedPipeBinding.SendTimeout = TimeSpan.MaxValue;
            netNamedPipeBinding.OpenTimeout = TimeSpan.MaxValue;
            netNamedPipeBinding.CloseTimeout = TimeSpan.MaxValue;
            netNamedPipeBinding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            netNamedPipeBinding.TransferMode = TransferMode.Buffered;
            // Buffered transfer requires MaxBufferSize to equal MaxReceivedMessageSize, so both
            // use the 1 MB limit and any larger message is rejected.
            netNamedPipeBinding.MaxBufferSize = RESTRICTED_SIZE_1_MB; //regular size - 1mb
            // The pool limits memory kept for reuse across messages, not the size of a single
            // message.
            netNamedPipeBinding.MaxBufferPoolSize = MAX_SIZE_100_MB; // 100 mb
            netNamedPipeBinding.MaxReceivedMessageSize = RESTRICTED_SIZE_1_MB; //regular size - 1mb
            
            serviceHost = new UICommunicationServiceHost(
                serviceType: typeof(DefaultUIService),
                provider: provider,
                network: network,
                zoneEngine: zoneEngine,
                baseAddresses: new Uri(URI_NET_PIPE));

            // Add an endpoint with defined Namepipe URI, binding and contract.
            serviceHost.AddServiceEndpoint(typeof(IUIService), netNamedPipeBinding, ENDPOINT_NET_PIPE);
        }

        /// <summary>
        /// Must be called before any UI client can connect. The dispatch behavior is attached
        /// during this call.
        /// </summary>
        public void Open()
        {
            serviceHost.Open();
        }

        /// <summary>
        /// Closes the host and with it the pipe endpoint.
        /// </summary>
        public void Close()
        {
            serviceHost.Close();
        }
    }
}
