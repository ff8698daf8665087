/*
 * Code-behind for a plain UserControl whose constructor only loads its XAML markup and which adds
 * no other logic.
 */
using System.Windows.Controls;

namespace ELBELIA.ConditionalActionPlugin.Views
{
    /// <summary>
    /// Interaction logic for ConditionalActionView.xaml
    /// </summary>
    public partial class ConditionalActionView : UserControl
    {
        #region Constructor
        public ConditionalActionView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
