using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Essentials;

namespace MvvmHelpers
{
    /// <summary>
    /// A range collection for lists bound to views: its changes and their notifications are made on the main
    /// thread. A change asked for on another thread waits until the main thread has made it, so two threads'
    /// changes never interleave and the views never read the list while it is being changed.
    /// </summary>
    public class UiObservableRangeCollection<T> : ObservableRangeCollection<T>
    {
        public UiObservableRangeCollection()
        {
        }

        public UiObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public new void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add) =>
            MainThread.InvokeOnMainThreadAsync(() => base.AddRange(collection, notificationMode)).Wait();

        public new void ReplaceRange(IEnumerable<T> collection, bool reset = false) =>
            MainThread.InvokeOnMainThreadAsync(() => base.ReplaceRange(collection, reset)).Wait();

        public override void RemoveRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Remove) =>
            MainThread.InvokeOnMainThreadAsync(() => base.RemoveRange(collection, notificationMode)).Wait();

        protected override void ClearItems() =>
            MainThread.InvokeOnMainThreadAsync(() => base.ClearItems()).Wait();

        protected override void InsertItem(int index, T item) =>
            MainThread.InvokeOnMainThreadAsync(() => base.InsertItem(index, item)).Wait();

        protected override void RemoveItem(int index) =>
            MainThread.InvokeOnMainThreadAsync(() => base.RemoveItem(index)).Wait();

        protected override void SetItem(int index, T item) =>
            MainThread.InvokeOnMainThreadAsync(() => base.SetItem(index, item)).Wait();

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) =>
            MainThread.InvokeOnMainThreadAsync(() => base.OnCollectionChanged(e)).Wait();

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) =>
            MainThread.BeginInvokeOnMainThread(() => base.OnPropertyChanged(e));
    }
}
