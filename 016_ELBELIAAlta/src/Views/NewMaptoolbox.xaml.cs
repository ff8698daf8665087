namespace ELBELIA.Alta.Views
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for the new map toolbox view.
    /// </summary>
    public partial class NewMaptoolbox : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewMaptoolbox"/> class.
        /// </summary>
        public NewMaptoolbox()
        {
            // InitializeComponent creates the Toolbox element declared in the XAML, so it must run
            // before that element is used.
            this.InitializeComponent();
        }
    }
}
