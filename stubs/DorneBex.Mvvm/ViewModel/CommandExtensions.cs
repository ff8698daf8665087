// Stands in for the InvalidateCanExecute command helper of the maker's MVVM library (namespace System, where every 016 caller sees it).
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace System
{
    public static class CommandInvalidationExtensions
    {
        /// <summary>Asks a toolkit command to raise CanExecuteChanged, on the application's dispatcher when called from another thread.</summary>
        public static void InvalidateCanExecute(this ICommand command)
        {
            if (command is not IRelayCommand relayCommand) return;
            if (DorneBex.Mvvm.Mvvm.Current?.Dispatcher is { } dispatcher && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(relayCommand.NotifyCanExecuteChanged);
                return;
            }
            relayCommand.NotifyCanExecuteChanged();
        }
    }
}
