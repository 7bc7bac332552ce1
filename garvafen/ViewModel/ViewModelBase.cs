/*
 * Base of the view models. It is a DependencyObject, so view models can hold dependency
 * properties and reach their Dispatcher, and it raises INotifyPropertyChanged.PropertyChanged:
 * OnPropertyChanged sends plain PropertyChangedEventArgs, OnPropertyChangedExt sends
 * PropertyChangedExtendedEventArgs carrying the old and the new value.
 */
using System.ComponentModel;
using System.Windows;

namespace garvafen.ViewModel
{
    public abstract class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChangedExt(string propertyName, object oldValue, object newValue)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedExtendedEventArgs(propertyName, oldValue, newValue));
        }
    }
}
