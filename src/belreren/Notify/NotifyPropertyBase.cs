/*
 * Gives derived classes a shared INotifyPropertyChanged implementation that can report one
 * property, named by the calling member by default, or all properties at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace belreren.Notify
{
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {             
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyRaised([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void FireChange()
        {
            // A null property name tells WPF bindings that every property may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
