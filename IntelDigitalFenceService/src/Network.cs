/*
 * Reads the connected wireless network through the Windows Native Wifi API in wlanapi.dll.
 * GetCurrentWirelessNetwork opens a client handle, lists the wireless interfaces and passes the
 * first connected one to QueryConnection. QueryConnection reads that interface's current
 * connection attributes and turns the SSID, profile name and security settings into WirelessData.
 * The client handle and the native memory returned by the API are released in finally blocks, and
 * Check turns any non-zero API result into a Win32Exception. The private structs mirror the native
 * layouts so Marshal.PtrToStructure can copy them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Intel.DigitalFence;

namespace Intel.DigitalFenceService
{
    public interface INetwork
    {
        /// <summary>
        /// The connected wireless network; empty SSID and name when none is connected.
        /// </summary>
        WirelessData GetCurrentWirelessNetwork();
    }

    /// <summary>
    /// The wireless network over Windows' Native Wifi API.
    /// </summary>
    public class Network : INetwork
    {
        private const uint WLAN_CLIENT_VERSION = 2;
        private const uint ERROR_SUCCESS = 0;
        private const int WLAN_INTF_OPCODE_CURRENT_CONNECTION = 7;
        private const int WLAN_INTERFACE_STATE_CONNECTED = 1;

        /// <summary>
        /// Sequential layout in the native field order and sizes is required: reordering or
        /// resizing a field shifts every later field and corrupts the copied values. The
        /// 256-character Unicode buffer takes 512 bytes, which makes each item 16 + 512 + 4 = 532
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;
            public int isState;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DOT11_SSID
        {
            /// <summary>
            /// Only the first uSSIDLength of the 32 bytes belong to the SSID.
            /// </summary>
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WLAN_ASSOCIATION_ATTRIBUTES
        {
            public DOT11_SSID dot11Ssid;
            public int dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint uDot11PhyIndex;
            public uint wlanSignalQuality;
            public uint ulRxRate;
            public uint ulTxRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WLAN_SECURITY_ATTRIBUTES
        {
            public int bSecurityEnabled;
            public int bOneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_CONNECTION_ATTRIBUTES
        {
            /// <summary>
            /// QueryConnection reads only strProfileName, wlanAssociationAttributes and
            /// wlanSecurityAttributes, but the other fields must stay so that those three keep
            /// their native offsets.
            /// </summary>
            public int isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            public WLAN_ASSOCIATION_ATTRIBUTES wlanAssociationAttributes;
            public WLAN_SECURITY_ATTRIBUTES wlanSecurityAttributes;
        }

        private static class NativeMethods
        {
            [DllImport("wlanapi.dll")]
            internal static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, int opCode, IntPtr pReserved,
                out uint pdwDataSize, out IntPtr ppData, out int pWlanOpcodeValueType);

            [DllImport("wlanapi.dll")]
            internal static extern void WlanFreeMemory(IntPtr pMemory);
        }

        public WirelessData GetCurrentWirelessNetwork()
        {
            IntPtr handle;
            uint negotiatedVersion;
            // If opening fails, Check throws before the try, so no handle is closed; the
            // negotiated version is not used afterwards.
            Check(NativeMethods.WlanOpenHandle(WLAN_CLIENT_VERSION, IntPtr.Zero, out negotiatedVersion, out handle));
            try
            {
                IntPtr interfaceList;
                Check(NativeMethods.WlanEnumInterfaces(handle, IntPtr.Zero, out interfaceList));
                try
                {
                    // WLAN_INTERFACE_INFO_LIST: item count, current index, then the items.
                    int count = Marshal.ReadInt32(interfaceList);
                    // Item i is read at base + 8 + i * itemSize. With a 532-byte item, item 0
                    // starts at byte 8 and item 1 at byte 540.
                    int itemSize = Marshal.SizeOf(typeof(WLAN_INTERFACE_INFO));
                    for (int i = 0; i < count; i++)
                    {
                        var info = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(
                            new IntPtr(interfaceList.ToInt64() + 8 + i * itemSize), typeof(WLAN_INTERFACE_INFO));
                        if (info.isState == WLAN_INTERFACE_STATE_CONNECTED)
                        {
                            // Returning from inside both try blocks means QueryConnection finishes
                            // while the handle is still open; only then is the list freed and the
                            // handle closed.
                            return QueryConnection(handle, info.InterfaceGuid);
                        }
                    }
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(interfaceList);
                }
            }
            finally
            {
                NativeMethods.WlanCloseHandle(handle, IntPtr.Zero);
            }
            // Reached when no interface is connected, including when there are no interfaces at
            // all; callers get this empty value instead of null.
            return new WirelessData(string.Empty, string.Empty);
        }

        private static WirelessData QueryConnection(IntPtr handle, Guid interfaceGuid)
        {
            uint dataSize;
            IntPtr data;
            int valueType;
            // Opcode 7 asks for the current connection's attributes. A failure throws here, before
            // the try, so there is no data to free.
            Check(NativeMethods.WlanQueryInterface(handle, ref interfaceGuid, WLAN_INTF_OPCODE_CURRENT_CONNECTION,
                IntPtr.Zero, out dataSize, out data, out valueType));
            try
            {
                // PtrToStructure copies the native block into managed values, so freeing data in
                // the finally does not touch the returned result.
                var connection = (WLAN_CONNECTION_ATTRIBUTES)Marshal.PtrToStructure(data, typeof(WLAN_CONNECTION_ATTRIBUTES));
                DOT11_SSID ssid = connection.wlanAssociationAttributes.dot11Ssid;
                WLAN_SECURITY_ATTRIBUTES security = connection.wlanSecurityAttributes;
                // The SSID bytes are decoded as UTF-8 up to uSSIDLength; for a 4-byte SSID only
                // bytes 0 to 3 are read. A non-zero bSecurityEnabled counts as secure, and the
                // algorithm numbers are cast straight to the enums.
                return new WirelessData(
                    Encoding.UTF8.GetString(ssid.ucSSID, 0, (int)ssid.uSSIDLength),
                    connection.strProfileName,
                    security.bSecurityEnabled != 0,
                    (Dot11AuthenticationAlgorithm)security.dot11AuthAlgorithm,
                    (Dot11CipherAlgorithm)security.dot11CipherAlgorithm);
            }
            finally
            {
                NativeMethods.WlanFreeMemory(data);
            }
        }

        private static void Check(uint result)
        {
            if (result != ERROR_SUCCESS)
            {
                // Win32Exception is given the API's result code, so its message is the system text
                // for that code.
                throw new System.ComponentModel.Win32Exception((int)result);
            }
        }
    }
}
