using System.Windows;
using ELBELIA.Alta.ViewModels.Setup;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

[AutoView(typeof(SyncSettingsViewModel))]
public partial class SyncSettingsView : IView<SyncSettingsViewModel>, IWinView<SyncSettingsViewModel>
{
    private SyncSettingsViewModel _boundViewModel;

    public SyncSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Gets the view-model bound to this view.
    /// </summary>
    public SyncSettingsViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// Binds this view to the viewModel. Typically called during the constructor.
    /// </summary>
    public void BindViewModel(SyncSettingsViewModel viewModel)
    {
        // If we're already bound, unbind
        if (ViewModel is not null)
        {
            // ViewModel may fall back to DataContext here, so handlers are removed from whatever
            // model is currently visible, even one set only through DataContext.
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Bind
        if (Dispatcher.CheckAccess())
        {
            // The field is set before DataContext so the ViewModel getter returns this model even
            // while DataContext bindings are still updating.
            _boundViewModel = viewModel;
            DataContext = viewModel;
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            // DataContext is a dependency property and must be set on the UI thread; Invoke blocks
            // the caller until the binding is done.
            Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }

    // Reads the view-model from the DataContext on the UI thread.
    private SyncSettingsViewModel SafeCastDataContext()
    {
        // DataContext is read through the dispatcher because dependency properties throw when read
        // off the UI thread.
        return Dispatcher.CheckAccess()
            ? DataContext as SyncSettingsViewModel
            : Dispatcher.Invoke(() => DataContext as SyncSettingsViewModel);
    }

    /// <summary>
    /// Throws InvalidCastException if a view-model of another type is passed; null passes through
    /// and clears the binding.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((SyncSettingsViewModel)viewModel);

    // When the bound viewModel is disposed, stop listening for its disposal.
    private void WhenViewModelDisposed(object sender, EventArgs e)
    {
        // Only this handler is removed; the PropertyChanged subscription stays until BindViewModel
        // is called again.
        if (sender is not SyncSettingsViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    // When bound to a viewModel, and a property of that viewModel changes.
    private void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The handler is a no-op; it exists so BindViewModel has a matching subscription to
        // remove.
        if (sender is not SyncSettingsViewModel viewModel) return;
    }
}
