using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Essentials;

namespace MvvmHelpers
{
    /// <summary>
    /// A range collection whose change notifications are raised on the main thread, for lists bound to views.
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
            MainThread.BeginInvokeOnMainThread(() => base.OnCollectionChanged(e));

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) =>
            MainThread.BeginInvokeOnMainThread(() => base.OnPropertyChanged(e));
    }
}
