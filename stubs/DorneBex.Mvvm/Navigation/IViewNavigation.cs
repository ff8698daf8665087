// Stands in for DorneBex.Mvvm.IViewNavigation of the maker's MVVM library: the stack of screens a host shows.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorneBex.Mvvm
{
    public interface IViewNavigation
    {
        ScreenChangeMessage? CurrentScreen { get; }

        bool IsNavigatingHome { get; }

        ICommand? NavigateBackCommand { get; }

        IReadOnlyList<ScreenChangeMessage> Stack { get; }

        event EventHandler? ScreenChanged;

        bool CanNavigateBack();

        Task ShowView(ScreenRequest request);

        Task HideView(ScreenRequest request);

        Task<bool> NavigateHome();
    }
}
