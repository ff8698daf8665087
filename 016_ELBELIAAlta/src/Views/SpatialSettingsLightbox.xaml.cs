namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for SpatialSettingsLightbox.xaml
    /// </summary>
    public partial class SpatialSettingsLightbox : IView
    {
        public SpatialSettingsLightbox()
        {
            InitializeComponent();
        }
    }
}
