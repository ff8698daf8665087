// Stands in for DorneBex.Mvvm.IScreenChangeMessage of the maker's MVVM library: a request to show a view model's screen.
using System;
using System.Threading.Tasks;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm
{
    public interface IScreenChangeMessage
    {
        ViewContext ViewContext { get; set; }

        ScreenRequestType Type { get; set; }

        string? Token { get; set; }

        bool IsShowing { get; }

        bool IsHideRequested { get; }

        Type GetViewModelType();

        IViewModel? GetViewModel();

        Task Show();

        Task Hide();
    }
}
