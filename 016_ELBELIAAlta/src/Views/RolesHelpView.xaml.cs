/*
 * A view for RolesHelpViewModel that takes its model either from BindViewModel or from
 * DataContext. Binding first unsubscribes from the model the view currently reports. It then, on
 * the UI thread, records the new model, assigns it as DataContext and subscribes to its Disposed
 * and PropertyChanged events. The explicit IWinView members expose the control's own size,
 * alignment, visibility and input events through that interface.
 */
namespace ELBELIA.Alta.Views;

using ELBELIA.Alta.ViewModels;

using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

[AutoView(typeof(RolesHelpViewModel))]
public partial class RolesHelpView : UserControl, IView<RolesHelpViewModel>, IWinView<RolesHelpViewModel>
{
    /// <summary>
    /// Written only by BindViewModel; when set, ViewModel returns it without consulting
    /// DataContext.
    /// </summary>
    private RolesHelpViewModel? _boundViewModel;

    public RolesHelpView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Falls back to DataContext; the result is null when DataContext is empty or holds another
    /// type.
    /// </summary>
    public RolesHelpViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(RolesHelpViewModel viewModel)
    {
        // The old model is found through ViewModel, so a model supplied only via DataContext is
        // also unsubscribed before replacement.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext must be set on the dispatcher thread; callers on other threads are blocked
        // in Dispatcher.Invoke until the assignment and subscriptions complete.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;

            // Passing null clears DataContext and leaves nothing subscribed.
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
    /// Reading a dependency property off the owning thread is not allowed, so the cast runs on the
    /// dispatcher when needed.
    /// </summary>
    private RolesHelpViewModel? SafeCastDataContext() =>
        Dispatcher.CheckAccess() ? DataContext as RolesHelpViewModel : Dispatcher.Invoke(() => DataContext as RolesHelpViewModel);

    /// <summary>
    /// Throws InvalidCastException when handed a model that is not a RolesHelpViewModel.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((RolesHelpViewModel)viewModel);

    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not RolesHelpViewModel viewModel)
        {
            return;
        }

        // Only the Disposed handler is removed; the PropertyChanged handler and _boundViewModel
        // are kept.
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not RolesHelpViewModel viewModel)
        {
            return;
        }
    }

    #region IWinView Implementation

    /// <summary>
    /// Explicit IWinView properties forward to the UserControl's properties of the same names,
    /// reading and writing the same values.
    /// </summary>
    double IWinView.ActualHeight => ActualHeight;
    double IWinView.ActualWidth => ActualWidth;
    double IWinView.Height { get => Height; set => Height = value; }
    HorizontalAlignment IWinView.HorizontalAlignment { get => HorizontalAlignment; set => HorizontalAlignment = value; }
    bool IWinView.IsFocused => IsFocused;
    bool IWinView.IsVisible => IsVisible;
    Thickness IWinView.Margin { get => Margin; set => Margin = value; }
    double IWinView.MaxHeight { get => MaxHeight; set => MaxHeight = value; }
    double IWinView.MaxWidth { get => MaxWidth; set => MaxWidth = value; }
    double IWinView.MinHeight { get => MinHeight; set => MinHeight = value; }
    double IWinView.MinWidth { get => MinWidth; set => MinWidth = value; }
    object? IWinView.Tag { get => Tag; set => Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => VerticalAlignment; set => VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => Visibility; set => Visibility = value; }
    double IWinView.Width { get => Width; set => Width = value; }
    bool IWinView.IsLoaded => IsLoaded;

    /// <summary>
    /// Add and remove forward to the control's events, so a handler registered through IWinView is
    /// removed from the same event.
    /// </summary>
    event DependencyPropertyChangedEventHandler? IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }

    event DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged
    {
        add => IsVisibleChanged += value;
        remove => IsVisibleChanged -= value;
    }

    event MouseButtonEventHandler? IWinView.MouseDown
    {
        add => MouseDown += value;
        remove => MouseDown -= value;
    }

    event MouseButtonEventHandler? IWinView.MouseUp
    {
        add => MouseUp += value;
        remove => MouseUp -= value;
    }

    event RoutedEventHandler? IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;
    }

    #endregion
}
