/*
 * Binds a WPF user control for map export to its view model and presents the control to the
 * framework through IView and IWinView. The model lives in a private field and in DataContext, and
 * both are updated together on the UI thread. Event handlers follow the bound model, and the
 * interface members forward to the inherited control.
 */
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

using ViewModels = ELBELIA.Alta.ViewModels.Maps;

/// <summary>
///     The view for exporting a map.
/// </summary>
[AutoView(typeof(ViewModels.ExportMapViewModel))]
public partial class ExportView 
    : UserControl
    , IView<ViewModels.ExportMapViewModel>
    , IWinView<ViewModels.ExportMapViewModel>
{
    #region Members

    /// <summary>
    /// Stays null until BindViewModel runs, or after it is passed null.
    /// </summary>
    private ViewModels.ExportMapViewModel? _boundViewModel;

    #endregion
    #region Constructors

    /// <summary>
    ///     Creates the view and loads its layout.
    /// </summary>
    public ExportView()
    {
        // Builds the control tree from the matching XAML, so the named elements exist before any
        // binding.
        InitializeComponent();
    }

    #endregion
    #region Methods

    /// <inheritdoc/>
    public void BindViewModel(ViewModels.ExportMapViewModel? viewModel)
    {
        if(ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Dispatcher.CheckAccess tells whether the caller owns the control's thread. When it does
        // not, the same assignment is marshalled there and the caller blocks until it finishes.
        if(Dispatcher.CheckAccess() is true)
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;
            // Passing null clears DataContext and the field and subscribes nothing, so ViewModel
            // afterwards returns null.
            if(viewModel is not null)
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
        // Events from any sender that is not this model type are ignored.
        if (sender is not ViewModels.ExportMapViewModel vm) { return; }
        vm.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not ViewModels.ExportMapViewModel vm) { return; }
    }

    #endregion
    #region IView<ViewModels.ExportMapViewModel> Members

    /// <inheritdoc/>
    public ViewModels.ExportMapViewModel ViewModel
    {
        // A model assigned to DataContext by other means is still returned when nothing was bound
        // here.
        get { return _boundViewModel ?? SafeCastDataContext(); }
    }

    /// <inheritdoc/>
    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    #endregion
    #region IView<ViewModels.ExportMapViewModel> implementations

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        // A null argument passes the cast, but a mismatched type raises InvalidCastException.
        BindViewModel((ViewModels.ExportMapViewModel?)viewModel);
    }

    #endregion
    #region Helper methods

    private ViewModels.ExportMapViewModel SafeCastDataContext()
    {
        // The as-cast yields null for a missing or mismatched DataContext. The null-forgiving
        // operator only silences the compiler, so the declared non-null result can still be null.
        if (Dispatcher.CheckAccess() is true) { return (DataContext as ViewModels.ExportMapViewModel)!; }
        return Dispatcher.Invoke(() =>
        {
            return (DataContext as ViewModels.ExportMapViewModel)!;
        });
    }

    #endregion

    #region IWinView members


    /// <summary>
    /// Read-only sizes and states forward straight to the inherited members, and settable ones
    /// write through to the control.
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
    /// The event accessors hook the handler onto the control's own event. Removing it through the
    /// interface requires the same delegate instance that was added.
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
