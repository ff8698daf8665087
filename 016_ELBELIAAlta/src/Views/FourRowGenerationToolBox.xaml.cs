/*
 * User control whose constructor only builds its markup content; unlike the lightboxes, it does
 * not implement IView.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    public partial class FourRowGenerationToolBox : UserControl
    {
        public FourRowGenerationToolBox()
        {
            InitializeComponent();
        }
    }
}
