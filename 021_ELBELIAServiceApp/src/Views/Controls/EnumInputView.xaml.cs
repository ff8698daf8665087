namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    ///  Interaction logic for EnumInputView.xaml
    /// </summary>
    public partial class EnumInputView
    {
        /// <summary>
        /// Builds the child controls declared in EnumInputView.xaml.
        /// </summary>
        public EnumInputView()
        {
            InitializeComponent();
        }
    }
}
