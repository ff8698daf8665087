namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NewMapFourRowSetupToolbox.xaml
    /// </summary>
    public partial class NewMapFourRowSetupToolbox : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the NewMapFourRowSetupToolbox class.
        /// </summary>
        public NewMapFourRowSetupToolbox()
        {
            // Code-behind only loads the XAML; map setup behaviour comes from its bindings.
            this.InitializeComponent();
        }
    }
}
