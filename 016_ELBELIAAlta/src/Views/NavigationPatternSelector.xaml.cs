/*
 * Code-behind for a navigation pattern selector control; it only loads the XAML-defined content
 * via InitializeComponent.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for NavigationPatternSelector.xaml
/// </summary>
public partial class NavigationPatternSelector : UserControl
{
    #region Constructor

    public NavigationPatternSelector()
    {
        InitializeComponent();
    }

    #endregion
}
