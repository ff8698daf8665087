/*
 * Code-behind for a license selection view that implements IView; the constructor builds its
 * markup content, and the OnLoad handler has an empty body.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for LicenseSelectionView.xaml
    /// </summary>
    public partial class LicenseSelectionView : UserControl, IView
    {
        public LicenseSelectionView()
        {
            this.InitializeComponent();
        }

        void OnLoad(object sender, RoutedEventArgs args)
        {

        }
    }
}
