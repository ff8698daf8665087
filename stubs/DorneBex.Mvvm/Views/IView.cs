// Stands in for DorneBex.Mvvm.IView of the maker's MVVM library: a view that shows a view model.
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm
{
    public interface IView
    {
        IViewModel? ViewModel { get; }

        void BindViewModel(IViewModel viewModel);
    }
}
