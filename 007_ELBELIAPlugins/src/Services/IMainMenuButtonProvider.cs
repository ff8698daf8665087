using System;
using System.Collections.Generic;
using JS.Common.Logging;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// OnLoad hands over the host and logger before Buttons is read; raise ButtonsChanged whenever
    /// Buttons changes so the menu rebuilds.
    /// </summary>
    public interface IMainMenuButtonProvider
    {
        void OnLoad(IMainMenuViewModel parent, IPluginHost host, IApplicationServiceProvider applicationServices, ILogger logger);
        IEnumerable<MainMenuButton> Buttons { get; }

        event EventHandler ButtonsChanged;
        void Cleanup();
    }

    /// <summary>
    /// Gives providers read access to the buttons the main menu already shows.
    /// </summary>
    public interface IMainMenuViewModel
    {
        IEnumerable<MainMenuButton> MainButtons { get; }
    }
}
