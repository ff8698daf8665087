// Stands in for DorneBex.Mvvm.ViewModel.IViewModelFactory of the maker's MVVM library: creates view models.
using System;

namespace DorneBex.Mvvm.ViewModel
{
    public interface IViewModelFactory
    {
        T CreateViewModel<T>() where T : IViewModel;

        IViewModel CreateViewModel(Type viewModelType);
    }
}
