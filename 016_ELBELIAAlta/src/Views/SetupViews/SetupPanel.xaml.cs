using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews;

/// <summary>
/// Interaction logic for SetupPanel.xaml
/// </summary>
public partial class SetupPanel : UserControl
{
    public SetupPanel()
    {
        // Content and bindings come entirely from the markup; no code-behind logic.
        this.InitializeComponent();
    }
}
