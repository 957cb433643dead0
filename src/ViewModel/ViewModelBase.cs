/*
 * Base for view models. OnPropertyChanged raises PropertyChanged with the given name, doing
 * nothing when no handler is attached. SendMessage returns its argument unchanged unless a
 * subclass overrides it.
 */
using System.ComponentModel;

namespace WelsaTro.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public virtual string SendMessage(string message)
        {
            return message;
        }
    }
}
