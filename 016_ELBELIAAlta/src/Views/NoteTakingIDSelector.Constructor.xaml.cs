namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NoteTakingIDSelector.xaml
    /// </summary>
    public partial class NoteTakingIDSelector : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the NoteTakingIDSelector class.
        /// </summary>
        public NoteTakingIDSelector()
        {
            // Code-behind only loads the XAML; selection is handled by its bindings.
            this.InitializeComponent();
        }
    }
}
