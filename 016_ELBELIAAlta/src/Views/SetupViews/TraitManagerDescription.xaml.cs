/*
 * Code-behind for a XAML user control marked as IView; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews
{
    /// <summary>
    /// Interaction logic for TraitManagerDescription.xaml
    /// </summary>
    public partial class TraitManagerDescription : UserControl, IView
    {
        public TraitManagerDescription()
        {
            InitializeComponent();
        }
    }
}
