using ELBELIA.Alta.ViewModels.Licensing;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

/// <summary>
/// The licences of the signed-in account.
/// </summary>
public partial class SelectLicenseView : IView<SelectLicenseViewModel>, IWinView<SelectLicenseViewModel>
{
    private SelectLicenseViewModel _boundViewModel;

    public SelectLicenseView()
    {
        InitializeComponent();
    }

    public SelectLicenseViewModel ViewModel => _boundViewModel ?? (Dispatcher.CheckAccess()
        ? DataContext as SelectLicenseViewModel
        : Dispatcher.Invoke(() => DataContext as SelectLicenseViewModel));

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// DataContext is a dependency property, so it is set on the UI thread.
    /// </summary>
    public void BindViewModel(SelectLicenseViewModel viewModel)
    {
        Dispatcher.Invoke(() =>
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
        });
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((SelectLicenseViewModel)viewModel);
}
