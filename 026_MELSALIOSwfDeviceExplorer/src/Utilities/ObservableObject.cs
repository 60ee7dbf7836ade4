using System.ComponentModel;

namespace MELSALIO.Swf.DeviceExplorer.Utilities
{
    /// <summary>
    /// Base of the models and view models that tell the view about property changes.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
