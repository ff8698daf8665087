// Stands in for DorneBex.Mvvm.IView<T> of the maker's MVVM library: a view typed by its view model.
namespace DorneBex.Mvvm
{
    public interface IView<T> : IView
    {
        new T ViewModel { get; }

        void BindViewModel(T viewModel);
    }
}
