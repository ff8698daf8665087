using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for MapInfoListItem.xaml
    /// </summary>
    public partial class MapInfoListItem : UserControl
    {
        /// <summary>
        /// Only builds the XAML layout; this list item does not implement IView.
        /// </summary>
        public MapInfoListItem()
        {
            InitializeComponent();
        }
    }
}
