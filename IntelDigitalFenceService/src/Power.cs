using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// The machine's power capabilities (powrprof.dll) and their settings (powercfg).
    /// </summary>
    public class Power
    {
        // SYSTEM_POWER_CAPABILITIES is 76 bytes; AoAc (connected standby) is its byte 20.
        private const int POWER_CAPABILITIES_SIZE = 76;
        private const int AOAC_OFFSET = 20;
        private const string POWERCFG = "powercfg.exe";

        private static class NativeMethods
        {
            [DllImport("powrprof.dll")]
            [return: MarshalAs(UnmanagedType.U1)]
            internal static extern bool GetPwrCapabilities([Out] byte[] systemPowerCapabilities);

            [DllImport("powrprof.dll")]
            [return: MarshalAs(UnmanagedType.U1)]
            internal static extern bool IsPwrSuspendAllowed();

            [DllImport("powrprof.dll")]
            [return: MarshalAs(UnmanagedType.U1)]
            internal static extern bool IsPwrHibernateAllowed();
        }

        public static bool IsConnectedStandbyPlatform()
        {
            byte[] capabilities = new byte[POWER_CAPABILITIES_SIZE];
            return NativeMethods.GetPwrCapabilities(capabilities) && capabilities[AOAC_OFFSET] != 0;
        }

        public static bool IsSuspendStateEnabled()
        {
            return NativeMethods.IsPwrSuspendAllowed();
        }

        public static bool IsHibernateStateEnabled()
        {
            return NativeMethods.IsPwrHibernateAllowed();
        }

        public void EnableHibernateState()
        {
            new Shell().Execute(POWERCFG, "/hibernate on");
        }

        /// <summary>
        /// Allows wake timers on battery and on mains in the active power scheme.
        /// </summary>
        public void EnableWakeTimers()
        {
            IShell shell = new Shell();
            shell.Execute(POWERCFG, "/setacvalueindex scheme_current sub_sleep rtcwake 1");
            shell.Execute(POWERCFG, "/setdcvalueindex scheme_current sub_sleep rtcwake 1");
            shell.Execute(POWERCFG, "/setactive scheme_current");
        }
    }

    /// <summary>
    /// The system's disks, read through WMI.
    /// </summary>
    public static class Drive
    {
        /// <summary>
        /// True when one of the disks is an Intel SSD.
        /// </summary>
        public static bool IsIntelProSSD
        {
            get
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Model FROM Win32_DiskDrive"))
                {
                    return searcher.Get().Cast<ManagementObject>()
                        .Select(disk => (disk["Model"] ?? string.Empty).ToString().ToUpperInvariant())
                        .Any(model => model.Contains("INTEL") && model.Contains("SSD"));
                }
            }
        }
    }
}
