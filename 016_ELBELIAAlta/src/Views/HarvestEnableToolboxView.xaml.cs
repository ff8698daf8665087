using System.Windows.Controls;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// The lightbox shown while a harvest is being enabled: its title and progress message.
    /// </summary>
    public partial class HarvestEnableToolboxView : UserControl, IView, DorneBex.Mvvm.IView
    {
        public HarvestEnableToolboxView()
        {
            InitializeComponent();
        }

        IViewModel DorneBex.Mvvm.IView.ViewModel => DataContext as IViewModel;

        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => DataContext = viewModel;
    }
}
