// Stands in for the InvalidateCanExecute command helper of the maker's MVVM library.
using CommunityToolkit.Mvvm.Input;

namespace DorneBex.Mvvm.ViewModel
{
    public static class RelayCommandExtensions
    {
        /// <summary>Raises CanExecuteChanged, on the application's dispatcher when called from another thread.</summary>
        public static void InvalidateCanExecute(this IRelayCommand command)
        {
            if (Mvvm.Current?.Dispatcher is { } dispatcher && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(command.NotifyCanExecuteChanged);
                return;
            }
            command.NotifyCanExecuteChanged();
        }
    }
}
