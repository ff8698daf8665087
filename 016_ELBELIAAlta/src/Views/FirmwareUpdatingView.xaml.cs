/*
 * Ties a WPF user control showing firmware update progress to its view model. BindViewModel puts
 * the model into a private field and into DataContext on the dispatcher thread, and it swaps
 * Disposed and PropertyChanged subscriptions from the old model to the new. The ViewModel property
 * reads the field first and falls back to DataContext. The IWinView members pass layout properties
 * and input events to the inherited control.
 */
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ViewModels = ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.Views;

/// <summary>
///     The view of the firmware progress bar and check 
///     for errors.
/// </summary>
[AutoView(typeof(ViewModels.FirmwareUpdatingViewModel))]
public partial class FirmwareUpdatingView 
    : UserControl
    , IView<ViewModels.FirmwareUpdatingViewModel>
    , IWinView<ViewModels.FirmwareUpdatingViewModel>
{
    #region Members

    /// <summary>
    /// Holds the model given to BindViewModel. It is null before the first bind or after binding
    /// null.
    /// </summary>
    private ViewModels.FirmwareUpdatingViewModel? _boundViewModel;

    #endregion
    #region Constructors

    /// <summary>
    ///     Creates the view and loads its layout.
    /// </summary>
    public FirmwareUpdatingView()
    {
        InitializeComponent();
    }

    #endregion
    #region Methods

    /// <inheritdoc/>
    public void BindViewModel(ViewModels.FirmwareUpdatingViewModel? viewModel)
    {
        // The previous model comes from the ViewModel property, which may itself dispatch to the
        // UI thread when it has to read DataContext. Removing the handlers first keeps a repeated
        // bind of one instance from stacking duplicates.
        if(ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        if(Dispatcher.CheckAccess() is true)
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
            if(viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            // Dispatcher.Invoke is synchronous, so when BindViewModel returns, the field,
            // DataContext and the subscriptions are all in place.
            Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;
                if(viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }

    #endregion
    #region Event handlers

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        // Only the Disposed handler is detached here; PropertyChanged stays attached until the
        // next BindViewModel call.
        if (sender is not ViewModels.FirmwareUpdatingViewModel vm) { return; }
        vm.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not ViewModels.FirmwareUpdatingViewModel vm) { return; }
    }

    #endregion
    #region IView<ViewModels.FirmwareUpdatingViewModel> Members

    /// <inheritdoc/>
    public ViewModels.FirmwareUpdatingViewModel ViewModel
    {
        // The getter returns the field when it is set, and otherwise returns DataContext cast to
        // this model type.
        get { return _boundViewModel ?? SafeCastDataContext(); }
    }

    /// <inheritdoc/>
    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    #endregion
    #region IView<ViewModels.FirmwareUpdatingViewModel> implementations

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        // Non-generic callers reach the typed overload through this direct cast, which throws for
        // other view model types.
        BindViewModel((ViewModels.FirmwareUpdatingViewModel?)viewModel);
    }

    #endregion
    #region Helper methods

    private ViewModels.FirmwareUpdatingViewModel SafeCastDataContext()
    {
        // On the owning thread the as-cast runs directly. A mismatched DataContext gives null
        // despite the non-null return type.
        if (Dispatcher.CheckAccess() is true) { return (DataContext as ViewModels.FirmwareUpdatingViewModel)!; }
        return Dispatcher.Invoke(() =>
        {
            return (DataContext as ViewModels.FirmwareUpdatingViewModel)!;
        });
    }

    #endregion

    #region IWinView members


    /// <summary>
    /// Explicit IWinView members let framework code size, align, show and hide the control without
    /// depending on its concrete type.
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
    /// Handlers added through the interface subscribe to the control's own DataContextChanged
    /// event.
    /// </summary>
    event System.Windows.DependencyPropertyChangedEventHandler? IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }

    event System.Windows.DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged
    {
        add => IsVisibleChanged += value;
        remove => IsVisibleChanged -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseDown
    {
        add => MouseDown += value;
        remove => MouseDown -= value;
    }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseUp
    {
        add => MouseUp += value;
        remove => MouseUp -= value;
    }

    event System.Windows.RoutedEventHandler? IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;    
    }

    #endregion
}
