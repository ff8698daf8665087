/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using System.Windows;
using System.Windows.Controls;


namespace ELBELIA.Alta.Views
{
    public partial class ManualModeView : UserControl
    {
        public ManualModeView()
        {
            InitializeComponent();
        }
    }
}
