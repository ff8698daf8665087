/*
 * Binds an AccountDetailsViewModel on the dispatcher and returns it to callers on any thread,
 * preferring the bound reference over DataContext.
 */
using ELBELIA.Alta.ViewModels.Licensing;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

/// <summary>
/// The signed-in account.
/// </summary>
public partial class AccountDetailsView : IView<AccountDetailsViewModel>, IWinView<AccountDetailsViewModel>
{
    private AccountDetailsViewModel _boundViewModel;

    public AccountDetailsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// DataContext is read only when nothing has been bound, and off the UI thread the read is sent
    /// through Dispatcher.Invoke, which blocks until it returns.
    /// </summary>
    public AccountDetailsViewModel ViewModel => _boundViewModel ?? (Dispatcher.CheckAccess()
        ? DataContext as AccountDetailsViewModel
        : Dispatcher.Invoke(() => DataContext as AccountDetailsViewModel));

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// DataContext is a dependency property, so it is set on the UI thread.
    /// </summary>
    public void BindViewModel(AccountDetailsViewModel viewModel)
    {
        Dispatcher.Invoke(() =>
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
        });
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((AccountDetailsViewModel)viewModel);
}
