/*
 * Code-behind for a license info lightbox that implements IView; its constructor only calls
 * InitializeComponent to build the markup content.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for LicenseInfoViewLightbox.xaml
    /// </summary>
    public partial class LicenseInfoViewLightbox : UserControl, IView
    {
        public LicenseInfoViewLightbox()
        {
            this.InitializeComponent();
        }
    }
}
