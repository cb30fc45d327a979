/*
 * Gives screen models a lazily created refresh command, a busy flag raised on the main thread, and
 * a visibility flag that the appear and disappear hooks set.
 */
using System.Threading.Tasks;
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;

namespace MvvmHelpers
{
    /// <summary>
    /// Base of the screen models: appear and disappear keep ViewModelIsVisible, and RefreshAsyncCommand
    /// runs the subclass's ExecuteRefreshAsyncCommand.
    /// </summary>
    public abstract class BaseViewModel : ObservableObject, IBaseViewModel
    {
        bool uiViewModelIsBussy;
        IAsyncCommand refreshAsyncCommand;

        /// <summary>
        /// Created on first read and then reused. Each run calls the virtual
        /// ExecuteRefreshAsyncCommand.
        /// </summary>
        public IAsyncCommand RefreshAsyncCommand => refreshAsyncCommand ??= new AsyncCommand(() => ExecuteRefreshAsyncCommand());

        public bool UiViewModelIsBussy
        {
            get => uiViewModelIsBussy;
            set => UiSetProperty(ref uiViewModelIsBussy, value);
        }

        public bool ViewModelIsVisible { get; set; }

        public virtual void ViewModelDidAppear() => ViewModelIsVisible = true;

        public virtual void ViewModelDidDisappear() => ViewModelIsVisible = false;

        /// <summary>
        /// By default this does nothing. Because it is internal, only overrides in the same
        /// assembly can replace it.
        /// </summary>
        internal virtual Task ExecuteRefreshAsyncCommand() => Task.CompletedTask;
    }
}
