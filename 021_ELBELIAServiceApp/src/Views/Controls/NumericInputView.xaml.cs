namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    ///  Interaction logic for NumericInputView.xaml
    /// </summary>
    public partial class NumericInputView
    {
        /// <summary>
        /// Builds the child controls declared in NumericInputView.xaml.
        /// </summary>
        public NumericInputView()
        {
            InitializeComponent();
        }
    }
}
