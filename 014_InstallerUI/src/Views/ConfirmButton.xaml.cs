using System.Windows.Controls;

namespace InstallerUI.Views
{
    /// <summary>
    /// Interaction logic for ConfirmButton.xaml
    /// </summary>
    public partial class ConfirmButton : UserControl
    {
        /// <summary>
        /// Loads ConfirmButton.xaml; this control has no other code-behind.
        /// </summary>
        public ConfirmButton()
        {
            InitializeComponent();
        }
    }
}
