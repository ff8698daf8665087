using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for IdSelectorLightbox.xaml
    /// </summary>
    public partial class IdSelectorLightbox : UserControl, IView
    {
        /// <summary>
        /// Builds the controls declared in IdSelectorLightbox.xaml with no extra logic here.
        /// </summary>
        public IdSelectorLightbox()
        {
            this.InitializeComponent();
        }
    }
}
