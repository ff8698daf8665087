namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for MainMenu.xaml
/// </summary>
public partial class MainMenu
{
    public MainMenu()
    {
        // Loads the menu layout from MainMenu.xaml.
        InitializeComponent();
    }
}
