/*
 * Code-behind for a settings user control that shows a NoteTakingSettingsViewModel as its
 * DataContext and exposes itself through the IView and IWinView interfaces. BindViewModel moves
 * the Disposed and PropertyChanged subscriptions from the old view model to the new one, and does
 * the assignment on the dispatcher thread. ViewModel prefers the instance given to BindViewModel
 * and otherwise reads DataContext, so a view model set from outside still shows through.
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

[AutoView(typeof(NoteTakingSettingsViewModel))]
public partial class NoteTakingSettingsView : UserControl, IView<NoteTakingSettingsViewModel>, IWinView<NoteTakingSettingsViewModel>
{
    private NoteTakingSettingsViewModel? _boundViewModel;

    public NoteTakingSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns the explicitly bound instance if there is one, else DataContext cast to the
    /// view-model type, which yields null when DataContext holds anything else.
    /// </summary>
    public NoteTakingSettingsViewModel ViewModel =>
        _boundViewModel ?? SafeCastDataContext();

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// Binding the same instance twice is harmless: its handlers are removed first and then added
    /// once, so each event reaches one handler. Passing null clears DataContext.
    /// </summary>
    public void BindViewModel(NoteTakingSettingsViewModel? viewModel)
    {
        // Unsubscribing must happen before _boundViewModel changes, because ViewModel reads that
        // field and would then return the new instance.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext is a dependency property and may only be set on the control's dispatcher
        // thread.
        if (Dispatcher.CheckAccess())
        {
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
            // Invoke blocks until the lambda has run, so the binding is in place when
            // BindViewModel returns.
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

    private NoteTakingSettingsViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
            return DataContext as NoteTakingSettingsViewModel;

        // Reading DataContext follows the same thread rule; the synchronous Invoke hands the cast
        // result back to the caller.
        return Dispatcher.Invoke(() => DataContext as NoteTakingSettingsViewModel);
    }

    /// <summary>
    /// A null argument casts to null and clears the binding; an instance of another view-model type
    /// throws InvalidCastException.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) =>
        BindViewModel((NoteTakingSettingsViewModel)viewModel);

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not NoteTakingSettingsViewModel viewModel)
            return;

        // Only the Disposed subscription is dropped here; the field and DataContext keep the
        // instance until the next BindViewModel.
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not NoteTakingSettingsViewModel viewModel)
            return;
    }

    #region IWinView Explicit Implementations

    /// <summary>
    /// Each IWinView member maps onto the same-named member this control inherits from WPF, so a
    /// caller holding the interface reads and sets the control's real size, layout and visibility.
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
    /// Handlers added through the interface events go onto the control's own events and see the
    /// same notifications as handlers attached directly.
    /// </summary>
    event DependencyPropertyChangedEventHandler IWinView.DataContextChanged { add => base.DataContextChanged += value; remove => base.DataContextChanged -= value; }
    event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged { add => base.IsVisibleChanged += value; remove => base.IsVisibleChanged -= value; }
    event MouseButtonEventHandler IWinView.MouseDown { add => base.MouseDown += value; remove => base.MouseDown -= value; }
    event MouseButtonEventHandler IWinView.MouseUp { add => base.MouseUp += value; remove => base.MouseUp -= value; }
    event RoutedEventHandler IWinView.Loaded { add => base.Loaded += value; remove => base.Loaded -= value; }

    #endregion IWinView Explicit Implementations
}
