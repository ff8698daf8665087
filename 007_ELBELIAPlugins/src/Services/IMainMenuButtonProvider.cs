using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// OnLoad hands over the main menu before Buttons is read; raise ButtonsChanged whenever
    /// Buttons changes so the menu rebuilds.
    /// </summary>
    public interface IMainMenuButtonProvider
    {
        Task OnLoad(IMainMenuViewModel parent);
        IReadOnlyList<MainMenuButton> Buttons { get; }

        event EventHandler<AsyncEventArgs> ButtonsChanged;
    }

    /// <summary>
    /// Gives providers read access to the buttons the main menu already shows.
    /// </summary>
    public interface IMainMenuViewModel
    {
        IReadOnlyList<MainMenuButton> MainButtons { get; }
    }
}
