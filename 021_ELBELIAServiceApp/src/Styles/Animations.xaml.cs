using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.ServiceApp.Styles
{
    public partial class Animations : ResourceDictionary
    {
    }
}
