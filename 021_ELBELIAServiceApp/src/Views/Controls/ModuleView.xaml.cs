using ELBELIA.Alta.Views;

namespace ELBELIA.ServiceApp.Views.Controls
{
    /// <summary>
    ///  Interaction logic for ModuleView.xaml
    /// </summary>
    public partial class ModuleView : IView
    {
        /// <summary>
        /// Builds the child controls declared in ModuleView.xaml; the class also implements IView.
        /// </summary>
        public ModuleView()
        {
            InitializeComponent();
        }
    }
}
