using ELBELIA.Alta.ViewModels.Setup;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

/// <summary>
/// The preferences page of the harvest cycle button.
/// </summary>
public partial class HarvestCycleSetupView : IView<HarvestCycleSetupViewModel>, IWinView<HarvestCycleSetupViewModel>
{
    private HarvestCycleSetupViewModel _boundViewModel;

    public HarvestCycleSetupView()
    {
        InitializeComponent();
    }

    public HarvestCycleSetupViewModel ViewModel => _boundViewModel ?? (Dispatcher.CheckAccess()
        ? DataContext as HarvestCycleSetupViewModel
        : Dispatcher.Invoke(() => DataContext as HarvestCycleSetupViewModel));

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// DataContext is a dependency property, so it is set on the UI thread.
    /// </summary>
    public void BindViewModel(HarvestCycleSetupViewModel viewModel)
    {
        Dispatcher.Invoke(() =>
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
        });
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((HarvestCycleSetupViewModel)viewModel);
}
