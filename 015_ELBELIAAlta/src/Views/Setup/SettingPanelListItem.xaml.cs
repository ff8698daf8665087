/*
 * A UserControl that only builds its visual content; nothing else.
 */
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Setup
{
    public partial class SettingPanelListItem : UserControl
    {
        public SettingPanelListItem()
        {
            InitializeComponent();
        }
    }
}
