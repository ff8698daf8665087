using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    ///     Interaction logic for the maps setup screen.
    /// </summary>
    public partial class MapsSetupScreen : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapsSetupScreen"/> class.
        /// </summary>
        public MapsSetupScreen()
        {
            // InitializeComponent builds the XAML tree holding the TwoColumnListBox.
            this.InitializeComponent();
        }

        /// <summary>
        /// The column focus handlers take no action when a column gets focus.
        /// </summary>
        private void Column1GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Column2GotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
