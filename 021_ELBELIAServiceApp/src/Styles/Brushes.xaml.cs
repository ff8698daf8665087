using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELBELIA.ServiceApp.Styles
{
    public partial class Brushes : ResourceDictionary
    {
    }
}
