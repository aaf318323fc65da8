// Replaces the maker's libmpv ManualObservableCollection (not served): an observable collection
// whose whole content can be replaced at once with a single reset notification.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace libmpv.Collections
{
    public class ManualObservableCollection<T> : ObservableCollection<T>
    {
        public ManualObservableCollection()
        {
        }

        public ManualObservableCollection(List<T> items) : base(items ?? new List<T>())
        {
        }

        /// <summary>
        /// Replaces the content with the given items; stops adding when the token is cancelled.
        /// Listeners are told once, after the change.
        /// </summary>
        public void ReplaceRange(IEnumerable items, CancellationToken cancellationToken = default)
        {
            CheckReentrancy();
            Items.Clear();
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    Items.Add((T)item);
                }
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
