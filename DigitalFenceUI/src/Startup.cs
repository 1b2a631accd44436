using System;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Entry point that lets only one UI instance run per machine and brings an existing instance
    /// to the front instead of starting another.
    /// </summary>
    public class Startup
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        private static int SW_SHOW = 5;

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(HandleRef hWnd);

        [STAThread]
        public static void Main()
        {
            string guid = typeof(Startup).GUID.ToString();
            // The "Global\" prefix makes the mutex visible across all sessions, and the Startup
            // type's GUID gives every copy of this build the same name.
            Mutex mtx = new Mutex(false, "Global\\" + guid);
            try
            {
                // A zero timeout returns at once: true means this process owns the mutex and runs
                // the app, false means another instance holds it.
                if (mtx.WaitOne(0, false))
                {
                    App.Main();
                }
                else
                {
                    BringExecutingAppToFront();
                }
            }
            finally
            {
                // Disposal happens only after App.Main returns, so the mutex stays held for the
                // whole life of the window.
                if (mtx != null) { mtx.Dispose(); }
            }
        }

        // Brings the application to foreground.
        private static Boolean BringExecutingAppToFront()
        {
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            int currentId = Process.GetCurrentProcess().Id;
            // Finds other processes with the same name as this assembly and excludes the current
            // one; only the first match is activated.
            Process[] processes = Process.GetProcessesByName(appName).Where(p => p.Id != currentId).ToArray();
            if (processes.Length > 0)
            {
                IntPtr hWnd = processes[0].MainWindowHandle;
                SetForegroundWindow(hWnd);
                ShowWindow(hWnd, SW_SHOW);
                // Returns true when another instance was found, even if that instance has no main
                // window handle.
                SetFocus(new HandleRef(null, hWnd));
                return true;
            }
            return false;
        }
    }
}
