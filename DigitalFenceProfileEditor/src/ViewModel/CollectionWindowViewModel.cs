/*
 * View model for a window that shows a swappable user control, with a title and a default 400 by
 * 500 size.
 */
using System.Windows.Controls;

namespace DigitalFenceProfileEditor.ViewModel
{
    public class CollectionWindowViewModel : ViewModelBase
    {
        public string WindowTitle { get; set; }

        public CollectionWindowViewModel()
	    {
            Height = 400;
            Width = 500;
	    }

        public double Height { get; set; }

        public double Width { get; set; }

        private UserControl currentControl;

        public UserControl CurrentControl
        {
            get { return currentControl; }
            // Only this property raises a change notification; changes to the title or size made
            // after binding are not announced.
            set { currentControl = value;
            OnPropertyChanged("CurrentControl");
            }
        }
    }
}
