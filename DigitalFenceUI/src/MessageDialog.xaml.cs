/*
 * Dialog that shows the running assembly's version in its Version text element and closes when
 * Escape is released.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : MetroWindow
    {
        public MessageDialog()
        {
            InitializeComponent();
            Version.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void MessageDialog_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
