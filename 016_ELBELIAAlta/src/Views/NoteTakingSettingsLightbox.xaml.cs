namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NoteTakingSettingsLightbox.xaml
    /// </summary>
    public partial class NoteTakingSettingsLightbox : UserControl, IView
    {
        /// <summary>
        /// Initializes a new instance of the NoteTakingSettingsLightbox class.
        /// </summary>
        public NoteTakingSettingsLightbox()
        {
            // Marked as IView; settings are edited through the XAML bindings, not code here.
            this.InitializeComponent();
        }
    }
}
