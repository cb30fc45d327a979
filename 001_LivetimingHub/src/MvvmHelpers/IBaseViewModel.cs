using MvvmHelpers.Interfaces;

namespace MvvmHelpers
{
    /// <summary>
    /// Base for screen models that react to appear and disappear.
    /// </summary>
    public interface IBaseViewModel : IObservableObject
    {
        /// <summary>
        /// Command to execute when refreshing the View Model data.
        /// </summary>
        IAsyncCommand RefreshAsyncCommand { get; }

        /// <summary>
        /// Called when the ViewModel is shown to the user.
        /// </summary>
        void ViewModelDidAppear();

        /// <summary>
        /// Called when the ViewModel is hidden from the user (navigated away from).
        /// </summary>
        void ViewModelDidDisappear();

        /// <summary>
        /// Determines if this ViewModel is currently busy loading data.
        /// </summary>
        bool UiViewModelIsBussy { get; set; }

        /// <summary>
        /// Determines if this ViewModel is currently being shown to the user.
        /// </summary>
        bool ViewModelIsVisible { get; set; }
    }
}
