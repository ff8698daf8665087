using System.Windows.Controls;

namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    ///  Interaction logic for SettingExpander.xaml
    /// </summary>
    public partial class SettingExpander
    {
        /// <summary>
        /// Builds the child controls declared in SettingExpander.xaml.
        /// </summary>
        public SettingExpander()
        {
            InitializeComponent();
        }
    }
}
