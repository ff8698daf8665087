/*
 * Code-behind for an icon UserControl defined in XAML, and its constructor only loads that markup.
 */
using System.Windows.Controls;

namespace ELBELIA.ConditionalActionPlugin.Views
{
    /// <summary>
    /// Interaction logic for PageIcon.xaml
    /// </summary>
    public partial class PageIcon : UserControl
    {
        #region Constructor
        public PageIcon()
        {
            InitializeComponent();
        }
        #endregion
    }
}
