namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PluginsToolbox.xaml
    /// </summary>
    public partial class PluginsToolbox : UserControl, IView
    {
        /// <summary>
        /// Initializes a new instance of the PluginsToolbox class.
        /// </summary>
        public PluginsToolbox()
        {
            // Marked as IView; code-behind only loads the XAML defined layout.
            this.InitializeComponent();
        }
    }
}
