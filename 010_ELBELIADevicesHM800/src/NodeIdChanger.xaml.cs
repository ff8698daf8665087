using ELBELIA.Alta.Views;
using System.Windows.Controls;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Lógica de interacción para NodeIdChanger.xaml
    /// </summary>
    public partial class NodeIdChanger : UserControl, IView
    {
        public NodeIdChanger()
        {
            // Loads the XAML markup; it must run before any named element is used.
            InitializeComponent();
        }
    }
}
