// Stand-in for the host's BusinessSystemExternalControlsLibrary: an ObservableCollection whose changes are serialised by a lock, with AddRange raising one Reset. Touches no WPF type.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BusinessSystemExternalControlsLibrary
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        #region Fields

        private readonly object _syncRoot = new object();

        #endregion

        #region Methods

        /// <summary>
        /// Adds all items, then raises a single Reset notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;

            bool added = false;
            lock (_syncRoot)
            {
                CheckReentrancy();
                foreach (T item in items)
                {
                    Items.Add(item);
                    added = true;
                }
            }

            if (added)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (_syncRoot)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (_syncRoot)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (_syncRoot)
            {
                base.SetItem(index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (_syncRoot)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void ClearItems()
        {
            lock (_syncRoot)
            {
                base.ClearItems();
            }
        }

        #endregion
    }
}
