/*
 * Code-behind for a WPF user control bound to a SetupViewModel. BindViewModel detaches handlers
 * from whichever model is current, stores the new model and sets it as DataContext on the UI
 * thread, then subscribes to Disposed and PropertyChanged. The ViewModel getter falls back to
 * casting DataContext when no model has been stored.
 */
using System;
using System.Windows.Controls;
using ELBELIA.Alta.ViewModels.Setup;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views.SetupViews;

[AutoView(typeof(SetupViewModel))]
public partial class SetupView : UserControl, IView<SetupViewModel>, IView, IWinView<SetupViewModel>, IWinView
{
    private SetupViewModel? _boundViewModel;

    public SetupView()
    {
        InitializeComponent();
    }

    public SetupViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(SetupViewModel viewModel)
    {
        // The getter may return a model taken from DataContext, so its handlers are removed even
        // if BindViewModel never set it.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        if (Dispatcher.CheckAccess())
        {
            AttachViewModel();
        }
        else
        {
            Dispatcher.Invoke(AttachViewModel);
        }

        void AttachViewModel()
        {
            _boundViewModel = viewModel;
            // Setting DataContext makes the model the XAML binding source. _boundViewModel lets
            // the getter skip the DataContext lookup.
            DataContext = viewModel;

            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
    }

    private SetupViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext as SetupViewModel;
        }

        // Dispatcher.Invoke blocks until the UI thread returns the cast result. The cast yields
        // null for any other type.
        return Dispatcher.Invoke(() => DataContext as SetupViewModel);
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        // Casting null succeeds, so a null model clears the binding. A different model type throws
        // InvalidCastException.
        BindViewModel((SetupViewModel)viewModel);
    }

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not SetupViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
    }
}
