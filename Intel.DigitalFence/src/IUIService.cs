/*
 * Defines how the UI process talks to the service over a duplex channel. Requests go through
 * IUIService, and notifications come back through IUICallback once the client has called
 * Subscribe. Operations that can fail for a reason the UI must show return a DigitalFenceErrorCode
 * instead of throwing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

namespace Intel.DigitalFence
{
    /// <summary>
    /// Use error code instead of exceptions
    /// Because we can not pass exception throw separate process in general  
    /// </summary>
    public enum DigitalFenceErrorCode
	{
		ERROR_SUCCESS = 0, // No error occurred.
        /// <summary>
        /// Returned when a network fails the allowed authentication or cipher check.
        /// </summary>
        ERROR_INVALID_SECURITY = 1,
        /// <summary>
        /// Returned when the SSID is on the configured blacklist. The service checks this before
        /// security, so a network failing both checks reports this code.
        /// </summary>
        ERROR_IN_BLACKLIST = 2,
        ERROR_INVALID_PARAMETER = 3,
	}

    public interface IUICallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the UI to handle the notice.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnConnectionChanged(WirelessData wlanNetwork);

        [OperationContract(IsOneWay = true)]
        void OnConfigurationChanged();
    }

    [ServiceContract(CallbackContract = typeof(IUICallback))]
    public interface IUIService
    {
        [OperationContract]
        List<WirelessData> GetWorkWirelessNetwork();

        [OperationContract]
        List<WirelessData> GetHomeWirelessNetwork();

        [OperationContract]
        bool SetHomeWirelessNetwork(List<WirelessData> wirelessList);

        [OperationContract]
        DigitalFenceErrorCode AddHomeWirelessNetwork(WirelessData wirelessNetwork);

        [OperationContract]
        DigitalFenceErrorCode RemoveHomeWirelessNetwork(WirelessData wirelessNetwork);

        [OperationContract]
        WirelessData GetConnectedWirelessNetwork();

        [OperationContract]
        bool IsCurrentNetworkAWorkNetwork();

        [OperationContract]
        bool IsSSIDInBlackList(string ssid);

        /// <summary>
        /// Registers the caller's callback channel. A client gets neither callback until it has
        /// made this call.
        /// </summary>
        [OperationContract]
        bool Subscribe();

        [OperationContract]
        bool Unsubscribe();

        [OperationContract]
        bool IsHomeZoneDetectionEnabled();

        [OperationContract]
        List<EventLogEntry> GetEventsHistory();

        [OperationContract]
        ConfigurationData GetConfigurationData();

        [OperationContract]
        bool IsInSafeZone();
    }
}
