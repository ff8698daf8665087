namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for ByteInputView.xaml
    /// </summary>
    public partial class ByteInputView
    {
        /// <summary>
        /// Builds the child controls declared in ByteInputView.xaml.
        /// </summary>
        public ByteInputView()
        {
            InitializeComponent();
        }
    }
}
