/*
 * WPF code-behind that attaches a DiagnosticPluginViewModel as the DataContext and handles wheel
 * scrolling for a ScrollViewer. BindViewModel detaches the current model's handlers, stores and
 * binds the new model on the UI thread, then subscribes to its Disposed and PropertyChanged
 * events. The ViewModel getter reads the stored field first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.ViewModels.Diagnostics;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views.Diagnostics;

[AutoView(typeof(DiagnosticPluginViewModel))]
public partial class DiagnosticPluginView : UserControl, IView<DiagnosticPluginViewModel>, IView, IWinView<DiagnosticPluginViewModel>, IWinView
{
    private DiagnosticPluginViewModel? _boundViewModel;

    public DiagnosticPluginView()
    {
        InitializeComponent();
    }

    private void WhenMouseWheelIsPreviewed(object sender, MouseWheelEventArgs e)
    {
        // Only a ScrollViewer whose vertical bar is currently shown is handled. Otherwise the
        // event keeps tunnelling to inner controls.
        if (sender is not ScrollViewer scrollViewer || scrollViewer.ComputedVerticalScrollBarVisibility != Visibility.Visible) return;
        // A positive Delta means the wheel was turned away from the user. For example, a Delta of
        // 120 lowers the offset by 120, which scrolls toward the top.
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
        // Marking the preview event handled keeps nested controls from scrolling a second time.
        e.Handled = true;
    }

    public DiagnosticPluginViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(DiagnosticPluginViewModel viewModel)
    {
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Dispatcher.Invoke blocks the caller until the UI thread has run AttachViewModel, so the
        // binding exists when this method returns.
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

            // A null can arrive through the IView overload, because casting null succeeds. In that
            // case no handlers are attached and the getter falls back to DataContext.
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
    }

    private DiagnosticPluginViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext as DiagnosticPluginViewModel;
        }

        return Dispatcher.Invoke(() => DataContext as DiagnosticPluginViewModel);
    }

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        BindViewModel((DiagnosticPluginViewModel)viewModel);
    }

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not DiagnosticPluginViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
    }
}
