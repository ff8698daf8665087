// Stands in for DorneBex.Mvvm.IViewRegisterer of the maker's MVVM library: registers an assembly's views with the view factory.
namespace DorneBex.Mvvm
{
    public interface IViewRegisterer
    {
        void RegisterViews(IViewFactory factory);
    }
}
