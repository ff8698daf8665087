using System.Windows;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta
{
    /// <summary>
    /// The floating ten-key window, as the view models use it.
    /// </summary>
    public interface IFloatingTenKey
    {
        event DependencyPropertyChangedEventHandler? IsVisibleChanged;

        bool IsVisible { get; }

        TenKeyViewModel ViewModel { get; }

        WindowState WindowState { get; set; }

        void BringIntoView();

        void Hide();

        void Show();
    }
}
