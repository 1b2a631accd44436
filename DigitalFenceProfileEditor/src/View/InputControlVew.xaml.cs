namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for InputControlVew.xaml
    /// </summary>
    public partial class InputControlVew : System.Windows.Controls.UserControl
    {
        public InputControlVew()
        {
            this.InitializeComponent();
        }
    }
}
