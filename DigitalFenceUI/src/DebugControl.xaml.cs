using System.Windows.Controls;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Interaction logic for DebugControl.xaml: the debug options tab of DEBUG builds.
    /// </summary>
    public partial class DebugControl : UserControl
    {
        public UICommunicationProxy proxy;

        public DebugControl()
        {
            InitializeComponent();
        }
    }
}
