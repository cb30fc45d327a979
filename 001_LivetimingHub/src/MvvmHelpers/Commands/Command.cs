/*
 * Adapts parameterless or typed delegates into one pair of object delegates, an action and an
 * optional condition. CanExecute and Execute forward to these.
 */
using System;
using System.Windows.Input;

namespace MvvmHelpers.Commands
{
    /// <summary>
    /// A command over an action, enabled while canExecute answers true.
    /// </summary>
    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        protected Command(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Without a condition the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => execute(parameter);

        /// <summary>
        /// The command does not watch its condition, so the event fires only when this is called.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class Command<T> : Command
    {
        /// <summary>
        /// The casts throw for a parameter of another type. For a value type T they also throw when
        /// the parameter is null.
        /// </summary>
        public Command(Action<T> execute, Func<T, bool> canExecute = null)
            : base(o => execute((T)o), canExecute == null ? null : o => canExecute((T)o))
        {
        }
    }
}
