namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WaitToolbox.xaml
    /// </summary>
    public partial class WaitToolbox : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the WaitToolbox class.
        /// </summary>
        public WaitToolbox()
        {
            // Not marked as IView; code-behind only loads the XAML.
            this.InitializeComponent();
        }
    }
}
