namespace ELBELIA.Alta.Views.SetupViews
{
    /// <summary>
    /// Interaction logic for PreferencesDescription.xaml
    /// </summary>
    public partial class PreferencesDescription : IView
    {
        public PreferencesDescription()
        {
            InitializeComponent();
        }
    }
}
