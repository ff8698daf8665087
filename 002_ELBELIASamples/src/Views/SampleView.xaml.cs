using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.Samples.Views {
    /// <summary>
    /// Interaction logic for SampleView.xaml
    /// </summary>
    public partial class SampleView : UserControl, IView {
        /// <summary>
        /// Initializes a new instance of the SampleView class.
        /// </summary>
        public SampleView() {
            // Implements IView only as a marker; it adds no members beyond the generated ones.
            this.InitializeComponent();
        }
    }
}
