/*
 * Code-behind for a vector image control that only loads its markup on construction.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class Failure : UserControl, IView
    {
        public Failure()
        {
            InitializeComponent();
        }
    }
}
