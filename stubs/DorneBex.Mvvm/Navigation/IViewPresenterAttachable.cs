// Stands in for DorneBex.Mvvm.IViewPresenterAttachable of the maker's MVVM library: a view model that drives a presenter.
namespace DorneBex.Mvvm
{
    public interface IViewPresenterAttachable
    {
        void AttachViewPresenter(IViewPresenter viewPresenter);
    }
}
