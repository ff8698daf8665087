using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews;

/// <summary>
/// Interaction logic for SelectedTraitDescriptionView.xaml
/// </summary>
public partial class SelectedTraitDescriptionView : UserControl
{
    public SelectedTraitDescriptionView()
    {
        // Loads the markup; displayed data arrives through the inherited DataContext.
        InitializeComponent();
    }
}
