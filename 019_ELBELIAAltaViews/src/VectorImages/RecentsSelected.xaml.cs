/*
 * Code-behind for a vector-image user control whose constructor only loads the content defined in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    /// <summary>
    /// Interaction logic for RecentsSelected.xaml
    /// </summary>
    public partial class RecentsSelected : UserControl
    {
        public RecentsSelected()
        {
            this.InitializeComponent();
        }
    }
}
