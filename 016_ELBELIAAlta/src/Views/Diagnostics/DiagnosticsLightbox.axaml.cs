/*
 * Code-behind for a WPF user control bound to a DiagnosticsViewModel. BindViewModel removes the
 * previous model's handlers, then sets the field and DataContext on the UI thread and subscribes
 * to Disposed and PropertyChanged. The ViewModel getter prefers the stored field and otherwise
 * casts DataContext, marshalling to the UI thread when needed.
 */
using System;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.ViewModels.Diagnostics;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views.Diagnostics;

[AutoView(typeof(DiagnosticsViewModel))]
public partial class DiagnosticsLightbox : UserControl, IView<DiagnosticsViewModel>, IView, IWinView<DiagnosticsViewModel>, IWinView
{
    private DiagnosticsViewModel? _boundViewModel;

    public DiagnosticsLightbox()
    {
        InitializeComponent();
    }

    public DiagnosticsViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(DiagnosticsViewModel viewModel)
    {
        // Handlers are removed before rebinding, so binding the same model twice leaves one
        // subscription of each.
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
            DataContext = viewModel;

            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
    }

    private DiagnosticsViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext as DiagnosticsViewModel;
        }

        // Reading DataContext off the UI thread is marshalled synchronously. A DataContext of
        // another type yields null.
        return Dispatcher.Invoke(() => DataContext as DiagnosticsViewModel);
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        // A non-null model of another type throws InvalidCastException here.
        BindViewModel((DiagnosticsViewModel)viewModel);
    }

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        // This handler does nothing unless the sender is a DiagnosticsViewModel. It removes only
        // the Disposed subscription, while the field and DataContext keep the model.
        if (sender is not DiagnosticsViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
    }
}
