using System.Windows.Controls;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for NoteTakingPaginationButton.xaml
/// </summary>
public partial class NoteTakingPaginationButton : Button
{
    /// <summary>
    /// InitializeComponent loads the button's XAML content and styling.
    /// </summary>
    public NoteTakingPaginationButton()
    {
        InitializeComponent();
    }
}
