/*
 * Runs as an installer component that blocks installation unless power and drive checks pass, then
 * prepares the machine. Install runs the checks first, and each throws InstallException to stop
 * setup. It then writes default settings to a registry-backed configuration store, backs up
 * registry state with an external tool, turns on hibernation and wake timers, and reinstalls a
 * monitor driver through devcon. Rollback and Uninstall remove the driver and clear the same
 * store, and Uninstall also restores the registry backup. Driver steps are skipped on
 * connected-standby platforms, and the driver folder is picked from OS bitness and the
 * WMI-reported version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ServiceProcess;
using System.ComponentModel;

using Intel.DigitalFence;
using System.Net;
using System.Management;
using System.Text.RegularExpressions;

namespace Intel.DigitalFenceService
{
    /// <summary>
    /// The RunInstaller attribute lets installer tooling find and run this class during setup.
    /// </summary>
    [RunInstaller(true)]
    public class Preconditions : Installer
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is created in InitializeComponent, so it is only disposed
            // on the managed-dispose path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Install, Rollback and Uninstall all open the configuration store with these two names,
        /// so changing either would leave settings written by one step unseen by the others.
        /// </summary>
        private const string COMPANY_NAME = "Intel";
        private const string PRODUCT_NAME = "Digital Fence";
        /// <summary>
        /// File name of the registry backup tool, resolved against the directory holding this
        /// assembly.
        /// </summary>
        private const string BACKUP_COMMAND = "DFRegBackup.exe";

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// Instance used for the state-changing power calls (hibernation, wake timers), while the
        /// checks use static Power methods.
        /// </summary>
        private Power power;
        /// <summary>
        /// Written by DriverSetup each time it runs and read only there.
        /// </summary>
        private Preconditions.OS_VERSION systemVersion;

        public Preconditions()
        {
            InitializeComponent();
            this.power = new Power();
        }

        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        /// <summary>
        /// Compares dotted version strings part by part from the left, and the first part that
        /// differs decides the result. For example, expected "6.1" and actual "6.2.9200": 6 equals
        /// 6, then 2 beats 1, so the result is true. Expected "6.1.1" and actual "6.1" returns
        /// false, because actual runs out of parts. A non-numeric actual part also gives false. A
        /// non-numeric expected part falls back to string comparison.
        /// </summary>
        private bool IsVersionEqualOrHigher(string expected, string actual)
        {
            string[] expectedItems = expected.Split(new char[] { '.' });
            string[] actualItems = actual.Split(new char[] { '.' });

            for (int i = 0; i < expectedItems.Length; i++)
            {
                if (i >= actualItems.Length)
                {
                    return false;
                }
                int value;
                if (!Int32.TryParse(actualItems[i], out value))
                {
                    return false;
                }
                int expectedValue;
                int compareResult = Int32.TryParse(expectedItems[i], out expectedValue)
                    ? value.CompareTo(expectedValue)
                    : actualItems[i].CompareTo(expectedItems[i]);
                if (compareResult < 0)
                {
                    return false;
                }
                else if(compareResult > 0)
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// DriverSetup uses the member names as driver folder names through ToString, so renaming
        /// WIN7 or WIN8 changes which folder it looks in.
        /// </summary>
        public enum OS_VERSION
        {
            UNKNOWN,
            UNSUPPORTED,
            WIN7 = 7,
            WIN8 = 8,
            WIN10 = 10
        }

        private enum SetupAction {Install, Remove}

        /// <summary>
        /// The order matters here. Both checks run before anything is changed, so a failed check
        /// leaves the machine untouched. Settings are written next. A failed registry backup is
        /// ignored, and a failed hibernation change is only logged. A failed wake-timer or driver
        /// step throws and aborts setup.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            VerifySuspendStateEnabled();
            CheckValidDrive();

            AddInitialSettings();

            // BackUpRestoreReg turns every failure into a plain Exception, and it is swallowed
            // here so a missing backup does not block installation.
            try{
                BackupReg();
            }catch (Exception){ }

            EnableHibernation();
            EnableWakeTimers();

            // Removing first clears any existing device node before the fresh install. A failure
            // here throws InstallException just like the install step does.
            UnInstallDriver();
            InstallDriver();
        }

        /// <summary>
        /// Suspend support is only required on platforms without connected standby.
        /// Connected-standby platforms just log a notice and pass.
        /// </summary>
        private void VerifySuspendStateEnabled()
        {
            if (false == Power.IsConnectedStandbyPlatform())
            {
                if (false == Power.IsSuspendStateEnabled())
                {
                    string message = Intel.DigitalFenceService.Properties.Resources.SuspendDisabled;
                    throw new InstallException(message);
                }
            }
            else
            {
                Logger.WriteInformationToEventViewer(Intel.DigitalFenceService.Properties.Resources.ConnectedStandbyDetected);
            }
        }

        /// <summary>
        /// Hibernation is enabled only when it is currently off, and failing to enable it is logged
        /// without stopping installation.
        /// </summary>
        private void EnableHibernation()
        {
            if (false == Power.IsHibernateStateEnabled())
            {
                Logger.WriteInformationToEventViewer(Intel.DigitalFenceService.Properties.Resources.HibernationDisabled);

                try
                {
                    power.EnableHibernateState();
                }
                catch (Exception)
                {
                    Logger.WriteErrorToEventViewer(Intel.DigitalFenceService.Properties.Resources.HibernationCantActivate);
                }
            }
        }

        private void CheckValidDrive()
        {
            if (false == Drive.IsIntelProSSD)
            {
                string message = Intel.DigitalFenceService.Properties.Resources.SSDNotDetected;
                throw new InstallException(message);
            }
        }

        /// <summary>
        /// UILevel comes from the installer context parameters, and any value of 3 or below is
        /// treated as silent, so no message box is shown.
        /// </summary>
        private bool InSilentMode()
        {
            string uiLevelString = Context.Parameters["UILevel"];
            int uiLevel = Int32.Parse(uiLevelString);
            if (uiLevel <= 3)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks for an msiexec process whose main window title equals the prodName parameter and
        /// uses that window as the message box owner. If none matches, the handle stays
        /// IntPtr.Zero.
        /// </summary>
        private void ShowMessage(string message, MessageBoxIcon iconType)
        {
            if (InSilentMode())
            {
                return;
            }

            IntPtr winHandle = IntPtr.Zero;
            string caption = Context.Parameters["prodName"];
            Process[] processArray = Process.GetProcessesByName("msiexec");
            foreach (Process item in processArray)
            {
                if (item.MainWindowTitle == caption)
                {
                    winHandle = item.MainWindowHandle;
                    break;
                }
            }

            NativeWindow window = new NativeWindow();
            window.AssignHandle(winHandle);

            try
            {
                MessageBox.Show(window, message, caption, MessageBoxButtons.OK, iconType);
            }
            finally
            {
                // ReleaseHandle is called in finally so the NativeWindow never keeps the borrowed
                // installer window handle, even if Show throws.
                window.ReleaseHandle();
            }
        }

        /// <summary>
        /// The one timeout covers both the stop and the start. For example, with 30000 ms and a
        /// stop that takes 12000 ms, the start wait gets 18000 ms. A service that is neither
        /// Running nor Stopped at the start is not stopped first, and it is only started if it has
        /// reached Stopped by the second check.
        /// </summary>
        public void RestartService(string serviceName, int timeoutMilliseconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                int startTicks = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                if (service.Status == ServiceControllerStatus.Running)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                // count the rest of the timeout
                int stoppedTicks = Environment.TickCount;
                // Environment.TickCount is used for elapsed time, so the remaining budget is the
                // original timeout minus the milliseconds spent stopping.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (stoppedTicks - startTicks));

                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
        }

        private void AddInitialSettings()
        {
            IConfigurationSource source = new RegistryConfigurationSource(COMPANY_NAME, PRODUCT_NAME);
            ConfigurationProvider provider = new ConfigurationProvider(source);

            // Each setter takes false as its second argument here, and the lists below are set
            // through overloads without that argument.
            provider.SetPeriodicWakeEnabled(true, false);
            provider.SetSleepDurationSeconds(900, false);// 15 min
            provider.SetOnlySecureNetworksAllowed(true, false);
            provider.SetWiredNetworkAllowed(true, false);
            provider.SetDomainControllerEnabled(true, false);

            provider.SetHomeZoneDetectionEnabled(true, false);
            provider.SetWorkZoneDetectionEnabled(true, false);
            provider.SetIsCheckDNSServersEnabled(false, false);
            provider.SetIsCheckDomainSuffixEnabled(false, false);
            provider.SetIsCheckIPSubnetsEnabled(false, false);

            // Algorithms are stored as their integer enum values: WPA and WPA-PSK for
            // authentication, TKIP and CCMP for ciphers.
            List<int> allowedAuthenticationAlgorithms = new List<int>() { (int)Dot11AuthenticationAlgorithm.Wpa, (int)Dot11AuthenticationAlgorithm.Wpa_PSK };
            provider.SetAllowedAuthenticationAlgorithms(allowedAuthenticationAlgorithms);

            List<int> allowedCipherAlgorithms = new List<int>() { (int)Dot11CipherAlgorithm.TKIP, (int)Dot11CipherAlgorithm.CCMP };
            provider.SetAllowedCipherAlgorithms(allowedCipherAlgorithms);

            // Initialize custom action libraries path
            provider.SetCustomActionLibrariesPath(new List<string>());
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled in only when
        /// DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void AddIntelITInitialSettings()
        {
            #region IT settings
            WirelessData onConnectNetwork = new WirelessData("TSNOfficeWLAN",
                "On Connect v2.1",
                true,
                Dot11AuthenticationAlgorithm.Wpa,
                Dot11CipherAlgorithm.CCMP);


            WirelessData primaryNetwork = new WirelessData("RSN2OfficeWLAN",
               "Primary WLAN Voice-Data v2",
               true,
               Dot11AuthenticationAlgorithm.Wpa,
               Dot11CipherAlgorithm.CCMP);

            List<WirelessData> workWireless = new List<WirelessData>();
            workWireless.Add(onConnectNetwork);
            workWireless.Add(primaryNetwork);

            IConfigurationSource source = new RegistryConfigurationSource(COMPANY_NAME, PRODUCT_NAME);
            ConfigurationProvider provider = new ConfigurationProvider(source);
            provider.SetWorkWirelessNetworks(workWireless);

            List<string> ssidBlackList = new List<string>() { "linksys", "NETGEAR", "dlink", "default", "hpsetup", "wireless" };
            provider.SetSSIDBlacklist(ssidBlackList);

            List<string> domainSuffixList = new List<string>() { "amr.corp.example" };
            provider.SetDomainSuffixList(domainSuffixList);

            List<string> dnsServersList = new List<string>() { "10.248.2.1", "10.3.86.116", "10.19.1.4" };
            provider.SetDNSServersList(dnsServersList);

            List<Subnet> ipSubnetsList = new List<Subnet>()
            {
                new Subnet(IPAddress.Parse("10.218.76.0"), IPAddress.Parse("255.255.252.0")),
            };
            provider.SetIPSubnetsList(false, ipSubnetsList);
            #endregion
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        /// <summary>
        /// Rollback removes the driver and clears the settings but does not run the registry
        /// restore that Uninstall performs.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            UnInstallDriver();
            IConfigurationSource source = new RegistryConfigurationSource(COMPANY_NAME, PRODUCT_NAME);
            source.ClearAll();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            UnInstallDriver();

            // A failed restore is ignored so the settings are still cleared afterward.
            try
            {
                RestoreReg();
            }
            catch (Exception) { }

            IConfigurationSource source = new RegistryConfigurationSource(COMPANY_NAME, PRODUCT_NAME);
            source.ClearAll();
        }

        /// <summary>
        /// Unlike hibernation, a failure here is both logged and rethrown, so installation stops.
        /// </summary>
        private void EnableWakeTimers()
        {
            try
            {
                power.EnableWakeTimers();
            }
            catch (Exception)
            {
                string message = Intel.DigitalFenceService.Properties.Resources.EnableWakeTimerFailed;
                Logger.WriteErrorToEventViewer(message);
                throw new InstallException(message);
            }
        }

        private void InstallDriver()
        {
            // Connected-standby platforms skip the driver entirely. This matches
            // VerifySuspendStateEnabled, which does not require suspend support on them either.
            if (true == Power.IsConnectedStandbyPlatform())
            {
                return;
            }
            DriverSetup(SetupAction.Install);
        }

        private void UnInstallDriver()
        {
            if (true == Power.IsConnectedStandbyPlatform())
            {
                return;
            }
            DriverSetup(SetupAction.Remove);
        }

        /// <summary>
        /// Builds the path assemblyDir\platform\osFolder\DigitalFenceMonitor.inf and runs
        /// devcon.exe from assemblyDir\platform with that working directory. For a 64-bit Windows
        /// 10 install, the command is devcon.exe install "…\x64\WIN8\DigitalFenceMonitor.inf"
        /// Root\DigitalFenceMonitor.
        /// </summary>
        private void DriverSetup(SetupAction action)
        {
            string execPath, fullCmdPath, finalCmdParams, platform, osFile;

            try
            {
                execPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                platform = GetPlatform();
                osFile = string.Empty;

                fullCmdPath = execPath + "\\" + platform;

                systemVersion = GetOSVersion();
                switch (systemVersion)
                {
                    case OS_VERSION.WIN7:
                        osFile = systemVersion.ToString();
                        break;

                    // Windows 10 reuses the WIN8 driver folder.
                    case OS_VERSION.WIN8:
                    case OS_VERSION.WIN10:
                        osFile = OS_VERSION.WIN8.ToString();
                        break;

                    // These InstallExceptions are caught by the handler below and wrapped again
                    // with the "Driver installation fail:" prefix.
                    case OS_VERSION.UNSUPPORTED:
                        throw new InstallException(Intel.DigitalFenceService.Properties.Resources.SystemNotSupported);

                    case OS_VERSION.UNKNOWN:
                    default:
                        throw new InstallException(Intel.DigitalFenceService.Properties.Resources.GetOsVersionFailed);
                }

                finalCmdParams = "\"" + fullCmdPath + "\\" + osFile + "\\DigitalFenceMonitor.inf\"";

                IShell shell = new Shell();
                shell.Execute(fullCmdPath + "\\devcon.exe",
                               GetInstallAction(action) + finalCmdParams + " Root\\DigitalFenceMonitor",
                               fullCmdPath);

                // Removal also runs the INF's DefaultUninstall section through SETUPAPI. Its
                // relative .\ path resolves against the working directory passed as fullCmdPath.
                if (SetupAction.Remove == action)
                {
                    shell = new Shell();
                    shell.Execute("RUNDLL32.EXE",
                    "SETUPAPI.DLL,InstallHinfSection DefaultUninstall 132 .\\" + osFile + "\\DigitalFenceMonitor.inf",
                                   fullCmdPath);
                }
            }
            catch (Exception e)
            {
                // e.ToString() includes the stack trace, so both the event log entry and the
                // InstallException message carry it.
                string message = "Driver installation fail:" + e.ToString();
                Logger.WriteErrorToEventViewer(message);
                throw new InstallException(message);
            }
        }

        /// <summary>
        /// The trailing space in each action word matters, because the caller concatenates it
        /// directly in front of the quoted INF path. An unmatched action gives an empty string.
        /// </summary>
        private string GetInstallAction(SetupAction action)
        {
            string actionStr = string.Empty;

            switch (action)
            {
                case SetupAction.Install:
                    actionStr = "install ";
                    break;

                case SetupAction.Remove:
                    actionStr = "remove ";
                    break;

                default:
                    break;
            }
            return actionStr;
        }

        /// <summary>
        /// This checks the operating system's bitness rather than the process's, so a 32-bit
        /// installer process on 64-bit Windows still picks the x64 folder.
        /// </summary>
        private string GetPlatform()
        {
            bool isAmd64 = Environment.Is64BitOperatingSystem;

            if (isAmd64)
            {
                return "x64";
            }

            return "x86";
        }

        /// <summary>
        /// Reads the Caption of the first Win32_OperatingSystem instance and keeps only its digits
        /// and dots. For example, "Microsoft Windows 8.1 Pro" becomes "8.1", which maps to WIN8.
        /// Any WMI failure or a caption with no digits gives UNKNOWN.
        /// </summary>
        public static Preconditions.OS_VERSION GetOSVersion()
        {
            OperatingSystem osVersion = Environment.OSVersion;
            string caption = string.Empty;

            try
            {
                using (ManagementObjectSearcher searcher = new
                    ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        caption = os["Caption"].ToString();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return OS_VERSION.UNKNOWN;
            }

            // Every digit in the caption is kept, so a caption carrying other numbers, such as a
            // server year, yields a string that matches no case and ends up UNSUPPORTED.
            String version = Regex.Replace(caption, "[^0-9.]", "");
            if (string.IsNullOrEmpty(version))
            {
                return OS_VERSION.UNKNOWN;
            }

            switch (version)
            {
                case "7":
                    // Windows 7 counts only when Environment.OSVersion reports a non-empty service
                    // pack. Otherwise it falls through to UNSUPPORTED.
                    if (!string.IsNullOrEmpty(osVersion.ServicePack))
                    {
                        return OS_VERSION.WIN7;
                    }
                    break;
                case "8":
                case "8.1":
                    return OS_VERSION.WIN8;
                case "10":
                    return OS_VERSION.WIN10;
                default:
                    break;
            }
            return OS_VERSION.UNSUPPORTED;
        }

        private void BackupReg()
        {
            BackUpRestoreReg(true);
        }

        private void RestoreReg()
        {
            BackUpRestoreReg(false);
        }

        /// <summary>
        /// Runs the backup tool from the assembly's directory, passing "B" to back up or "R" to
        /// restore. Any failure is replaced by a generic Exception whose message names the mode.
        /// </summary>
        private void BackUpRestoreReg(bool backup)
        {
            string execPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string finalCmdParams = backup ? "B" : "R";
            try
            {
                IShell shell = new Shell();
                shell.Execute(execPath + "\\" + BACKUP_COMMAND, finalCmdParams);
            }
            catch (Exception)
            {
                throw new Exception("Could not execute Backup Command " + (backup ? "BACKUP" : "RESTORE"));
            }
        }
    }
}
