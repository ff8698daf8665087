using ELBELIA.Alta.Views;
using System.Windows.Controls;

namespace ELBELIA.Devices.HM800
{
    #region NodeIdConfigurator

    /// <summary>
    /// Lógica de interacción para NodeIdConfigurator.xaml
    /// </summary>
    public partial class NodeIdConfigurator : UserControl, IView
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeIdConfigurator"/> class.
        /// </summary>
        public NodeIdConfigurator()
        {
            // Loads the XAML markup; it must run before any named element or binding in the view
            // is used.
            InitializeComponent();
        }

        #endregion
    }
    #endregion
}
