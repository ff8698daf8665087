// Stands in for DorneBex.Mvvm.IViewPresenter of the maker's MVVM library: the surface a view host puts views on.
namespace DorneBex.Mvvm
{
    public interface IViewPresenter
    {
        object? Content { get; }

        object? DialogContent { get; }

        object? NotificationContent { get; }

        /// <summary>Puts <paramref name="view"/> (or nothing) in the slot: the screen, a dialog over it, or a notification.</summary>
        void Present(IView? view, PresenterSlot slot);
    }

    public enum PresenterSlot
    {
        Content,
        Dialog,
        Notification,
    }
}
