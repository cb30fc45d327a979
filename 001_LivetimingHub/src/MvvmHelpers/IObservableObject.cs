using System.ComponentModel;

namespace MvvmHelpers
{
    /// <summary>
    /// An object whose bound properties raise PropertyChanged.
    /// </summary>
    public interface IObservableObject : INotifyPropertyChanged
    {
    }
}
