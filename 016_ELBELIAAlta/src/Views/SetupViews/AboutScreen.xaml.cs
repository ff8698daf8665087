/*
 * Code-behind whose only work is loading the control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.SetupViews;

public partial class AboutScreen : UserControl
{
    public AboutScreen()
    {
        this.InitializeComponent();
    }
}
