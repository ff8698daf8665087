/*
 * Code-behind for a WPF user control that displays a NewMapViewModel and exposes itself through
 * the IView and IWinView interfaces. BindViewModel detaches handlers from the current view model,
 * then stores the new one in both _boundViewModel and DataContext and attaches handlers, running
 * the assignment on the control's dispatcher thread. The ViewModel property prefers the stored
 * field and otherwise reads DataContext, so a view model set only through DataContext is still
 * reported.
 */
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

using DorneBex.Mvvm;
using ViewModels.Maps;


/// <summary>
/// Interaction logic for NewMapView.xaml
/// </summary>
[AutoView(typeof(NewMapViewModel))]
public partial class NewMapView : UserControl, IView<NewMapViewModel>, IWinView<NewMapViewModel>
{
    /// <summary>
    /// Written only inside BindViewModel on the dispatcher thread; while it is null, ViewModel
    /// falls back to DataContext.
    /// </summary>
    private NewMapViewModel? _boundViewModel;

    public NewMapView()
    {
        InitializeComponent();
    }

    #region IView<NewMapViewModel>

    /// <summary>
    /// When the field is null this reads DataContext, which can block on Dispatcher.Invoke from a
    /// background thread and yields null when DataContext holds another type.
    /// </summary>
    public NewMapViewModel? ViewModel =>
        _boundViewModel ?? SafeCastDataContext();

    DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// The order is detach, assign, attach; passing null clears both the field and DataContext, so
    /// ViewModel then reports null.
    /// </summary>
    public void BindViewModel(NewMapViewModel? viewModel)
    {
        // Remove handlers for old binding.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext belongs to the control's thread, so callers elsewhere go through
        // Dispatcher.Invoke, which blocks until the lambda ends and keeps this method synchronous.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
            if (viewModel is not null)
            {
                // Add handlers for new binding.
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
                    // Add handlers for new binding.
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;

                }
            });
        }
    }

    /// <summary>
    /// Safely gets the DataContext as <see cref="NewMapViewModel"/>.
    /// View ViewModel properties for actual type when safe.
    /// </summary>
    private NewMapViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext as NewMapViewModel;
        }

        return Dispatcher.Invoke(() => DataContext as NewMapViewModel);
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException for a view model of another type; null passes
    /// through and unbinds.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel)
    {
        BindViewModel((NewMapViewModel?)viewModel);
    }

    /// <summary>
    /// Only the Disposed handler is removed here; the PropertyChanged handler, _boundViewModel and
    /// DataContext still point at the disposed instance until BindViewModel runs again.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not NewMapViewModel vm) return;
        vm.Disposed -= WhenViewModelDisposed;
    }


    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not NewMapViewModel vm) return;
    }

    #endregion

    #region IWinView

    /// <summary>
    /// Each IWinView member forwards to the inherited WPF member of the same name, so setters
    /// change the control's own properties and must run on its thread.
    /// </summary>
    double IWinView.ActualHeight => ActualHeight;

    double IWinView.ActualWidth => ActualWidth;

    double IWinView.Height
    {
        get => Height;
        set => Height = value;
    }

    System.Windows.HorizontalAlignment IWinView.HorizontalAlignment
    {
        get => HorizontalAlignment;
        set => HorizontalAlignment = value;
    }

    bool IWinView.IsFocused => IsFocused;

    bool IWinView.IsVisible => IsVisible;

    System.Windows.Thickness IWinView.Margin
    {
        get => Margin;
        set => Margin = value;
    }

    double IWinView.MaxHeight
    {
        get => MaxHeight;
        set => MaxHeight = value;
    }

    double IWinView.MaxWidth
    {
        get => MaxWidth;
        set => MaxWidth = value;
    }

    double IWinView.MinHeight
    {
        get => MinHeight;
        set => MinHeight = value;
    }

    double IWinView.MinWidth
    {
        get => MinWidth;
        set => MinWidth = value;
    }

    object? IWinView.Tag
    {
        get => Tag;
        set => Tag = value;
    }

    System.Windows.VerticalAlignment IWinView.VerticalAlignment
    {
        get => VerticalAlignment;
        set => VerticalAlignment = value;
    }

    System.Windows.Visibility IWinView.Visibility
    {
        get => Visibility;
        set => Visibility = value;
    }

    double IWinView.Width
    {
        get => Width;
        set => Width = value;
    }

    bool IWinView.IsLoaded => IsLoaded;

    /// <summary>
    /// Subscribers are attached directly to the control's events, so removal through the interface
    /// detaches them from the control.
    /// </summary>
    event System.Windows.DependencyPropertyChangedEventHandler IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }

    event System.Windows.DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
    {
        add => IsVisibleChanged += value;
        remove => IsVisibleChanged -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown
    {
        add => MouseDown += value;
        remove => MouseDown -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp
    {
        add => MouseUp += value;
        remove => MouseUp -= value;
    }

    event System.Windows.RoutedEventHandler IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;
    }
    #endregion
}
