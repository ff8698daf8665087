namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for TextInputView.xaml
    /// </summary>
    public partial class TextInputView
    {
        /// <summary>
        /// Builds the child controls declared in TextInputView.xaml.
        /// </summary>
        public TextInputView()
        {
            InitializeComponent();
        }
    }
}
