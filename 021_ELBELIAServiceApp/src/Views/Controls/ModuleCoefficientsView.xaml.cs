namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    ///  Interaction logic for ModuleCoefficientsView.xaml
    /// </summary>
    public partial class ModuleCoefficientsView
    {
        /// <summary>
        /// Builds the child controls declared in ModuleCoefficientsView.xaml.
        /// </summary>
        public ModuleCoefficientsView()
        {
            InitializeComponent();
        }
    }
}
