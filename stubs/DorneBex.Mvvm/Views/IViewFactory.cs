// Stands in for DorneBex.Mvvm.IViewFactory of the maker's MVVM library: creates the view registered for a view model.
using System;

namespace DorneBex.Mvvm
{
    public interface IViewFactory
    {
        IView GetViewForViewModel<TViewModel>() where TViewModel : IDisposable;

        IView GetViewForViewModel(Type viewModelType);

        void Register<TViewModel, TView>() where TViewModel : IDisposable where TView : IView;

        void Register<TViewModel, TView>(Func<TView> creator) where TViewModel : IDisposable where TView : IView;

        IView CreateView<TView>() where TView : IView, new();
    }
}
