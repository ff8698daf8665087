namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    ///  Interaction logic for ChassisCoefficientsView.xaml
    /// </summary>
    public partial class ChassisCoefficientsView
    {
        /// <summary>
        /// Builds the child controls declared in ChassisCoefficientsView.xaml.
        /// </summary>
        public ChassisCoefficientsView()
        {
            InitializeComponent();
        }
    }
}
