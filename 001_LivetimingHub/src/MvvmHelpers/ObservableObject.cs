using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace MvvmHelpers
{
    /// <summary>
    /// Base for bindable objects. The Ui forms raise PropertyChanged on the main thread.
    /// </summary>
    public class ObservableObject : IObservableObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged, only when it differs from the stored one.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool UiSetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            UiRaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void UiRaisePropertyChanged([CallerMemberName] string propertyName = "") =>
            MainThread.BeginInvokeOnMainThread(() => RaisePropertyChanged(propertyName));
    }
}
