/*
 * Loads the XAML-defined vector image, then gives the control a dim gray foreground by default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.VectorImages
{
    /// <summary>
    /// Interaction logic for RemoveFromList.xaml
    /// </summary>
    public partial class RemoveFromList : UserControl
    {
        public RemoveFromList()
        {
            this.InitializeComponent();
            // Being a local value, it outranks an inherited or styled Foreground and overwrites
            // one set on the XAML root.
            this.Foreground = Brushes.DimGray;
        }
    }
}
