using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.VectorImages
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : UserControl, IView
    {
        /// <summary>
        /// Construction only builds the icon from its XAML markup.
        /// </summary>
        public Success()
        {
            this.InitializeComponent();
        }
    }
}
