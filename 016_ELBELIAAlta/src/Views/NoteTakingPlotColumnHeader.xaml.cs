/*
 * A column header for the note-taking plot that binds its NoteTakingPlotColumnHeaderViewModel on
 * the UI thread and passes the IWinView surface through to its own WPF members. BindViewModel
 * first removes the handlers from whichever view model ViewModel reports, then stores the new one,
 * sets DataContext and attaches the Disposed and PropertyChanged handlers. When it is called from
 * another thread, this work is marshalled through the dispatcher. ViewModel returns the stored
 * reference, or else reads DataContext on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.ViewModels.NoteTaking;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

[AutoView(typeof(NoteTakingPlotColumnHeaderViewModel))]
public partial class NoteTakingPlotColumnHeader : UserControl, IView<NoteTakingPlotColumnHeaderViewModel>, IWinView<NoteTakingPlotColumnHeaderViewModel>
{
    /// <summary>
    /// Written only by BindViewModel; while it is null, ViewModel falls back to DataContext.
    /// </summary>
    private NoteTakingPlotColumnHeaderViewModel? _boundViewModel;

    public NoteTakingPlotColumnHeader()
    {
        InitializeComponent();
    }

    public NoteTakingPlotColumnHeaderViewModel ViewModel =>
        _boundViewModel ?? SafeCastDataContext();

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(NoteTakingPlotColumnHeaderViewModel? viewModel)
    {
        // Detaching from whatever ViewModel returns, including a DataContext set elsewhere, means
        // that binding the same model twice leaves one handler of each kind rather than two;
        // removing a handler that was never added does nothing.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Both branches do the same work. The direct path skips a dispatcher round trip, and
        // Invoke blocks the caller until the bind is done.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
            // Binding null clears DataContext and leaves no handlers attached.
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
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

    /// <summary>
    /// DataContext is a dependency property, so it is read on the dispatcher; the result is null
    /// when DataContext holds anything other than this view model type.
    /// </summary>
    private NoteTakingPlotColumnHeaderViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
            return DataContext as NoteTakingPlotColumnHeaderViewModel;

        return Dispatcher.Invoke(() => DataContext as NoteTakingPlotColumnHeaderViewModel);
    }

    /// <summary>
    /// A view model of another type throws InvalidCastException here; null passes through and
    /// clears the binding.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) =>
        BindViewModel((NoteTakingPlotColumnHeaderViewModel)viewModel);

    /// <summary>
    /// This removes only its own handler from the disposed sender; _boundViewModel, DataContext and
    /// the PropertyChanged handler are left as they are.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not NoteTakingPlotColumnHeaderViewModel viewModel)
            return;

        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not NoteTakingPlotColumnHeaderViewModel viewModel)
            return;
    }

    #region IWinView Explicit Implementations

    /// <summary>
    /// Each member passes straight through to the inherited FrameworkElement member, so IWinView
    /// reads and writes the control's real layout state.
    /// </summary>
    double IWinView.ActualHeight => base.ActualHeight;
    double IWinView.ActualWidth => base.ActualWidth;
    double IWinView.Height { get => base.Height; set => base.Height = value; }
    HorizontalAlignment IWinView.HorizontalAlignment { get => base.HorizontalAlignment; set => base.HorizontalAlignment = value; }
    bool IWinView.IsFocused => base.IsFocused;
    bool IWinView.IsVisible => base.IsVisible;
    Thickness IWinView.Margin { get => base.Margin; set => base.Margin = value; }
    double IWinView.MaxHeight { get => base.MaxHeight; set => base.MaxHeight = value; }
    double IWinView.MaxWidth { get => base.MaxWidth; set => base.MaxWidth = value; }
    double IWinView.MinHeight { get => base.MinHeight; set => base.MinHeight = value; }
    double IWinView.MinWidth { get => base.MinWidth; set => base.MinWidth = value; }
    object IWinView.Tag { get => base.Tag; set => base.Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => base.VerticalAlignment; set => base.VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => base.Visibility; set => base.Visibility = value; }
    double IWinView.Width { get => base.Width; set => base.Width = value; }
    bool IWinView.IsLoaded => base.IsLoaded;

    /// <summary>
    /// Events are forwarded by adding and removing the caller's handler on the base event, so no
    /// wrapper delegate is held here.
    /// </summary>
    event DependencyPropertyChangedEventHandler IWinView.DataContextChanged { add => base.DataContextChanged += value; remove => base.DataContextChanged -= value; }
    event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged { add => base.IsVisibleChanged += value; remove => base.IsVisibleChanged -= value; }
    event MouseButtonEventHandler IWinView.MouseDown { add => base.MouseDown += value; remove => base.MouseDown -= value; }
    event MouseButtonEventHandler IWinView.MouseUp { add => base.MouseUp += value; remove => base.MouseUp -= value; }
    event RoutedEventHandler IWinView.Loaded { add => base.Loaded += value; remove => base.Loaded -= value; }

    #endregion IWinView Explicit Implementations
}
