/*
 * UserControl code-behind that only loads its XAML-defined content through InitializeComponent and
 * adds no logic beyond implementing IView and IComponentConnector.
 */
namespace Mvvm.Overlay.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using ELBELIA.Alta.Views;

    /// <summary>
    /// Interaction logic for ToastPanelHost.xaml
    /// </summary>
    public partial class ToastPanelHost : UserControl, IView, IComponentConnector
    {

        public ToastPanelHost()
        {
            this.InitializeComponent();
        }
    }
}
