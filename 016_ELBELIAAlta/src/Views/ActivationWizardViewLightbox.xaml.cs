/*
 * Code-behind for a user control that only loads its markup and marks itself as an IView.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for ActivationWizardViewLightbox.xaml
    /// </summary>
    public partial class ActivationWizardViewLightbox : UserControl, IView
    {
        public ActivationWizardViewLightbox()
        {
            InitializeComponent();
        }
    }
}
