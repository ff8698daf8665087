namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SpatialLegend.xaml
    /// </summary>
    public partial class SpatialLegend : UserControl, IView
    {
        /// <summary>
        /// Initializes a new instance of the SpatialLegend class.
        /// </summary>
        public SpatialLegend()
        {
            // Marked as IView; legend content comes entirely from its XAML bindings.
            this.InitializeComponent();
        }
    }
}
