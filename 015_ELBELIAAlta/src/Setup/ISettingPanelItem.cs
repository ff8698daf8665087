using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.Setup
{
    /// <summary>
    /// A node of a setup screen's settings tree.
    /// </summary>
    public interface ISettingPanelItem : ICleanup, IDisposable
    {
        string DisplayName { get; }

        string Name { get; }

        object View { get; }

        bool IsVisible { get; }

        bool IsLastSelected { get; set; }

        bool HasChildren { get; }

        IEnumerable<ISettingPanelItem> Children { get; }

        IEnumerable<IconButtonViewModel> Buttons { get; }

        ValueTask OnSelected();
    }

    /// <summary>
    /// An item that knows the settings tree node above it.
    /// </summary>
    public interface IParentedSettingPanelItem
    {
        ISettingPanelItem Parent { get; }
    }
}
