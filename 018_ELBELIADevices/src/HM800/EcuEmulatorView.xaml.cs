/*
 * Code-behind for an IView whose constructor only loads its XAML.
 */
using System.Windows.Controls;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.HM800
{
    public partial class EcuEmulatorView : IView
    {
        public EcuEmulatorView()
        {
            InitializeComponent();
        }
    }
}
