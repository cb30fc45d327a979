/*
 * Commands that run their work as a Task, with and without a typed parameter, built on ICommand.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmHelpers.Interfaces
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);
    }
}
