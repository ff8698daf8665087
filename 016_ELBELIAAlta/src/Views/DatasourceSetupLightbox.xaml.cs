using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for DatasourceSetupLightbox.xaml
    /// </summary>
    public partial class DatasourceSetupLightbox : UserControl, IView
    {
        /// <summary>
        /// Lightbox view for data source setup; layout and bindings come from its markup.
        /// </summary>
        public DatasourceSetupLightbox()
        {
            InitializeComponent();
        }
    }
}
