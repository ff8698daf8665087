using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews
{
    /// <summary>
    /// Interaction logic for TraitSetupButtons.xaml
    /// </summary>
    public partial class TraitSetupButtons : UserControl, IView
    {
        /// <summary>
        /// Marker view for the trait setup buttons; InitializeComponent loads the XAML-defined
        /// layout.
        /// </summary>
        public TraitSetupButtons()
        {
            InitializeComponent();
        }
    }
}
