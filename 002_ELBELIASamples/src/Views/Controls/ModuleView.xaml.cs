/*
 * Code-behind for a user control whose constructor only loads its XAML; the control is typed as
 * IView.
 */
using ELBELIA.Alta.Views;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Samples.Views.Controls
{
    /// <summary>
    /// Interaction logic for ModuleView.xaml
    /// </summary>
    public partial class ModuleView : UserControl, IView
    {
        public ModuleView()
        {
            InitializeComponent();
        }
    }
}
