// Stands in for DorneBex.Mvvm.IViewModelLocator of the maker's MVVM library: hands out view models per view context.
using System;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm
{
    public interface IViewModelLocator
    {
        ViewContext GetViewContext(IDisposable viewModel);

        T GetViewModel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext>? onCreateAction = null) where T : IDisposable;

        /// <summary>A new view model kept under no context.</summary>
        T GetViewModel<T>() where T : IDisposable => GetViewModel<T>(ViewContext.None);

        IViewModel GetViewModel(Type viewModelType, ViewContext context, bool newInstance = true, Func<IDisposable, ViewContext>? onCreateAction = null);
    }
}
