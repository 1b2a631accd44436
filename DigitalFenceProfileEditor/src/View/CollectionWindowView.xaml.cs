/*
 * Modal host window for the editor's input dialogs. Before it is shown, it finds an owner: the
 * active Win32 window when the process has no WPF Application, otherwise the application's main
 * window. It then asks WPF to center on that owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;


namespace DigitalFenceProfileEditor.View
{
	public partial class CollectionWindowView : Window
	{
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();
		public CollectionWindowView()
		{
			this.InitializeComponent();

            if (Application.Current == null)
            {
                // Without an Application object there is no WPF owner Window to assign, so the
                // owner is set through the raw handle returned by GetActiveWindow.
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
                helper.Owner = GetActiveWindow();
            }
            else
            {
                // For standalone
                Window owner = Application.Current.MainWindow;
                if (owner != null)
                {
                    this.Owner = owner;
                    this.Left = owner.Left + (owner.Width - this.ActualWidth) / 2.0;
                    this.Top = owner.Top + (owner.Height - this.ActualHeight) / 2.0;
                }
            }
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}
	}
}
