// Stands in for the ExecuteAsync command helper of the maker's libraries (namespace DorneBex.Core, which its 016 callers import).
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace DorneBex.Core
{
    public static class CommandExtensions
    {
        /// <summary>Runs the command if it can execute; an async command is awaited.</summary>
        public static Task ExecuteAsync(this ICommand command, object? parameter = null)
        {
            if (!command.CanExecute(parameter)) return Task.CompletedTask;
            if (command is IAsyncRelayCommand asyncCommand) return asyncCommand.ExecuteAsync(parameter);
            command.Execute(parameter);
            return Task.CompletedTask;
        }
    }
}
