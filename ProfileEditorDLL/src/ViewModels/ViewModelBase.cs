/*
 * Base for view models that raise PropertyChanged once per given name, in order, and raise nothing
 * when there are no subscribers.
 */
using System.ComponentModel;

namespace ProfileEditorDLL.ViewModels
{
  public class ViewModelBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(params string[] propertyNames)
    {
      if (this.PropertyChanged != null)
      {
        foreach (var propertyName in propertyNames)
        {
          var e = new PropertyChangedEventArgs(propertyName);
          this.PropertyChanged(this, e);
        }
      }
    }
  }
}
