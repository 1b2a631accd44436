namespace DigitalFenceProfileEditor.View
{
    /// <summary>
    /// Interaction logic for ListSelectionView.xaml
    /// </summary>
    public partial class ListSelectionView : System.Windows.Controls.UserControl
    {
        public ListSelectionView()
        {
            this.InitializeComponent();
        }
    }
}
