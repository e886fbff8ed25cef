// Stand-in for the host's BusinessSystemExternalControlsLibrary: an ObservableCollection with AddRange raising one Reset. Touches no WPF type.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BusinessSystemExternalControlsLibrary
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        #region Methods

        /// <summary>
        /// Adds all items, then raises a single Reset notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion
    }
}
