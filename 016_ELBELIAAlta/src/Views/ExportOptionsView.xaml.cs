/*
 * Connects a WPF user control to an export-options view model and exposes the control through two
 * framework interfaces. BindViewModel stores the model in both a private field and DataContext, so
 * XAML bindings and the ViewModel property see one object. It also moves event subscriptions from
 * the previous model to the new one. Any work that touches DataContext runs on the control's
 * dispatcher thread.
 */
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views;

using ViewModels = ELBELIA.Alta.ViewModels.Maps;

/// <summary>
///     The view of the chosen export options.
/// </summary>
[AutoView(typeof(ViewModels.ExportOptionsViewModel))]
public partial class ExportOptionsView 
    : UserControl
    , IView<ViewModels.ExportOptionsViewModel>
    , IWinView<ViewModels.ExportOptionsViewModel>
{
    #region Members

    /// <summary>
    /// This field is set only by BindViewModel. When it is null, ViewModel falls back to whatever
    /// DataContext holds.
    /// </summary>
    private ViewModels.ExportOptionsViewModel? _boundViewModel;

    #endregion
    #region Constructors

    /// <summary>
    ///     Creates the view and loads its layout.
    /// </summary>
    public ExportOptionsView()
    {
        InitializeComponent();
    }

    #endregion
    #region Methods

    /// <inheritdoc/>
    public void BindViewModel(ViewModels.ExportOptionsViewModel? viewModel)
    {
        // The old model is unsubscribed before the new one is subscribed. Binding the same
        // instance twice therefore removes its handlers and then adds them back, leaving exactly
        // one handler of each kind rather than two.
        if(ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Setting DataContext must happen on the control's own thread. A caller already on that
        // thread assigns it directly; any other caller waits on a blocking Dispatcher.Invoke that
        // does the same three steps.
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

    /// <summary>
    /// This handler detaches only Disposed. The field and DataContext still hold the disposed model
    /// until BindViewModel is called again.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not ViewModels.ExportOptionsViewModel vm) { return; }
        vm.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not ViewModels.ExportOptionsViewModel vm) { return; }
    }

    #endregion
    #region IView<ViewModels.ExportOptionsViewModel> Members

    /// <inheritdoc/>
    public ViewModels.ExportOptionsViewModel ViewModel
    {
        // The field set by BindViewModel is preferred. Otherwise the getter reads DataContext,
        // which gives null when no model of this type is present.
        get { return _boundViewModel ?? SafeCastDataContext(); }
    }

    /// <inheritdoc/>
    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    #endregion
    #region IView<ViewModels.ExportOptionsViewModel> implementations

    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        // The explicit cast lets null through, but it throws InvalidCastException for any other
        // view model type.
        BindViewModel((ViewModels.ExportOptionsViewModel?)viewModel);
    }

    #endregion
    #region Helper methods

    private ViewModels.ExportOptionsViewModel SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess() is true) { return (DataContext as ViewModels.ExportOptionsViewModel)!; }
        // Dependency properties cannot be read from a foreign thread, so the read runs
        // synchronously on the dispatcher and returns the result.
        return Dispatcher.Invoke(() =>
        {
            return (DataContext as ViewModels.ExportOptionsViewModel)!;
        });
    }

    #endregion

    #region IWinView members


    /// <summary>
    /// Each IWinView member is implemented explicitly and forwards to the inherited control
    /// property of the same name. Callers using the interface therefore read and change the real
    /// control state.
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
