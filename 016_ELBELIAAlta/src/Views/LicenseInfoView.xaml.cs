using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for LicenseInfoView.xaml
    /// </summary>
    public partial class LicenseInfoView : UserControl, IView
    {
        /// <summary>
        /// View showing licence details; layout and bindings come from its markup.
        /// </summary>
        public LicenseInfoView()
        {
            InitializeComponent();
        }
    }
}
