namespace ELBELIA.Alta.Views.SetupViews
{
    /// <summary>
    /// Interaction logic for PreferencesSetupButtons.xaml
    /// </summary>
    public partial class PreferencesSetupButtons : IView
    {
        public PreferencesSetupButtons()
        {
            InitializeComponent();
        }
    }
}
