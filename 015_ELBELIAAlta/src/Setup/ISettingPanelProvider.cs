using System;
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Setup
{
    /// <summary>
    /// Gives the settings, information and panel items of a device or plugin to the setup screen.
    /// </summary>
    public interface ISettingPanelProvider
    {
        string DisplayName { get; }

        string ImagePath { get; }

        ISettingsProvider SettingsProvider { get; }

        IInfoProvider InfoProvider { get; }

        IList<ISettingPanelItem> PanelItems { get; }

        event EventHandler SettingsChanged;

        void Cleanup();
    }

    /// <summary>
    /// A provider with its own place in the list, icon, visibility and buttons.
    /// </summary>
    public interface IOrderedSettingPanelProvider : ISettingPanelProvider
    {
        int Order { get; }

        object Icon { get; }

        bool IsVisible { get; }

        IEnumerable<IconButtonViewModel> Buttons { get; }
    }
}
