using System;
using System.Windows.Media;
using DorneBex.Mvvm;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The icons and colours traits are shown with.
    /// </summary>
    public interface ITraitVisualRegistry
    {
        event EventHandler<CreateIconEventArgs> IconRequested;

        object CreateIcon(string name);

        Color GetTraitColor(Trait trait);

        void RegisterTraitIcon(string traitName, AppIcon icon);

        void RegisterTraitColor(string traitName, Color color);
    }
}
