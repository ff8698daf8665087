/*
 * Code-behind for a vector-image user control whose only work is loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    /// <summary>
    /// Interaction logic for SliderThumb.xaml
    /// </summary>
    public partial class SliderThumb : UserControl
    {
        public SliderThumb()
        {
            this.InitializeComponent();
        }

    }
}
