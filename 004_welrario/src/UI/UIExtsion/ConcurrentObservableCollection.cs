using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace welrario.UI.UIExtsion
{
    /// <summary>
    /// ObservableCollection that can be filled from any thread: each change runs on the UI thread
    /// (inline when there is no application or when already there), so bound lists see it where
    /// WPF requires, and enumeration reads a snapshot taken under the same lock as the changes.
    /// </summary>
    public class ConcurrentObservableCollection<T> : ObservableCollection<T>, IEnumerable<T>, IEnumerable
    {
        private readonly object sync = new object();

        public ConcurrentObservableCollection()
        {
        }

        public ConcurrentObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds all items as one change (a Reset notification).
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            List<T> list = items.ToList();
            OnUI(() =>
            {
                lock (sync)
                {
                    foreach (T item in list)
                    {
                        Items.Add(item);
                    }
                }
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void InsertItem(int index, T item)
        {
            OnUI(() => { lock (sync) { base.InsertItem(index, item); } });
        }

        protected override void RemoveItem(int index)
        {
            OnUI(() => { lock (sync) { base.RemoveItem(index); } });
        }

        protected override void SetItem(int index, T item)
        {
            OnUI(() => { lock (sync) { base.SetItem(index, item); } });
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnUI(() => { lock (sync) { base.MoveItem(oldIndex, newIndex); } });
        }

        protected override void ClearItems()
        {
            OnUI(() => { lock (sync) { base.ClearItems(); } });
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            lock (sync)
            {
                return Items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        private static void OnUI(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
