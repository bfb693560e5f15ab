using System.ComponentModel;

namespace UI_Functions
{
    /// <summary>
    /// Base of the view models: tells bound views which property changed.
    /// </summary>
    public class base_vm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
