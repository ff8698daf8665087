// Stands in for DorneBex.Mvvm.IScreenViewModel of the maker's MVVM library: a view model shown as a screen.
using System.Threading.Tasks;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm
{
    public interface IScreenViewModel : IViewModel
    {
        bool CanNavigateBack();

        Task OnNavigateBack(BackNavigationArgs args);
    }
}
