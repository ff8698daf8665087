using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews
{
    /// <summary>
    /// Panel of the maps setup list: the maps as items.
    /// </summary>
    public class MapsSetupPanel : ItemsControl
    {
    }
}
