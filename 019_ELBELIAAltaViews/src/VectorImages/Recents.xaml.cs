using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    /// <summary>
    /// Interaction logic for Recents.xaml
    /// </summary>
    public partial class Recents : UserControl
    {
        /// <summary>
        /// Construction only builds the icon from its XAML markup.
        /// </summary>
        public Recents()
        {
            this.InitializeComponent();
        }
    }
}
