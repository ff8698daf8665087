/*
 * Code-behind for a firmware-updating lightbox that implements IView; its constructor only calls
 * InitializeComponent to build the markup content.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for FirmwareUpdatingLightbox.xaml
    /// </summary>
    public partial class FirmwareUpdatingLightbox : UserControl, IView
    {
        public FirmwareUpdatingLightbox()
        {
            this.InitializeComponent();
        }
    }
}
