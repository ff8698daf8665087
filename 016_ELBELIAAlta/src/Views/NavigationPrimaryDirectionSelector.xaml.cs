/*
 * Code-behind for a navigation primary direction selector control; its constructor only loads the
 * XAML-defined content via InitializeComponent.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for NavigationPrimaryDirectionSelector.xaml
/// </summary>
public partial class NavigationPrimaryDirectionSelector : UserControl
{
    #region Constructor

    public NavigationPrimaryDirectionSelector()
    {
        InitializeComponent();
    }

    #endregion
}
