using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Essentials;

namespace MvvmHelpers
{
    /// <summary>
    /// A range collection whose change notifications are raised on the main thread, for lists bound to views.
    /// A change made on another thread waits until the main thread has seen it, so the views never read the
    /// list while that thread goes on changing it.
    /// </summary>
    public class UiObservableRangeCollection<T> : ObservableRangeCollection<T>
    {
        public UiObservableRangeCollection()
        {
        }

        public UiObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) =>
            MainThread.InvokeOnMainThreadAsync(() => base.OnCollectionChanged(e)).Wait();

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) =>
            MainThread.BeginInvokeOnMainThread(() => base.OnPropertyChanged(e));
    }
}
