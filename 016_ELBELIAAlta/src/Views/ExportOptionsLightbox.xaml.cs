/*
 * Code-behind for an export options lightbox that implements IView; its constructor only builds
 * the markup content.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for ExportOptionsLightbox.xaml
    /// </summary>
    public partial class ExportOptionsLightbox : UserControl, IView
    {
        public ExportOptionsLightbox()
        {
            this.InitializeComponent();
        }
    }
}
