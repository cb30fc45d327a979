/*
 * Wraps a Task-returning delegate as a command. A counter of runs in progress lets CanExecute
 * refuse a second run when multiple executions are off. The non-generic form adapts a
 * parameterless delegate and ignores the parameter.
 */
using System;
using System.Threading.Tasks;
using MvvmHelpers.Interfaces;

namespace MvvmHelpers.Commands
{
    /// <summary>
    /// An awaitable command. Unless multiple executions are allowed, it cannot execute while a run is going.
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly Func<T, Task> execute;
        readonly bool allowsMultipleExecutions;
        int running;

        public AsyncCommand(Func<T, Task> execute, bool allowsMultipleExecutions = true)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With the default of true, this always answers true whatever is running.
        /// </summary>
        public bool CanExecute(object parameter) => allowsMultipleExecutions || running == 0;

        public async Task ExecuteAsync(T parameter)
        {
            // The counter is raised before the event so listeners already see the command as busy.
            // The finally block lowers it even when the delegate throws, and the exception then
            // propagates.
            running++;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                await execute(parameter).ConfigureAwait(true);
            }
            finally
            {
                running--;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The cast throws when the parameter is not a T. Because this is async void, a failure of
        /// the run does not reach the caller as a Task.
        /// </summary>
        public async void Execute(object parameter) => await ExecuteAsync((T)parameter);
    }

    public class AsyncCommand : AsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute, bool allowsMultipleExecutions = true)
            : base(_ => execute(), allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync() => ExecuteAsync(null);
    }
}
