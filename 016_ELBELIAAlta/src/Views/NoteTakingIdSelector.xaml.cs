/*
 * Code-behind for a WPF user control that displays an IdentifierSelectionViewModel through the
 * IView and IWinView interfaces. BindViewModel swaps the view model: it removes the Disposed and
 * PropertyChanged handlers from the one ViewModel currently reports, then writes _boundViewModel
 * and DataContext and adds the handlers to the new one on the control's dispatcher thread.
 * ViewModel returns the stored field first and falls back to DataContext, read on the UI thread.
 * The IWinView members relay layout properties and events to the control's own WPF members.
 */
using System.Windows.Controls;
using DorneBex.Core;

namespace ELBELIA.Alta.Views;

using ViewModels;
using DorneBex.Mvvm;
using DorneBex.Wpf;


/// <summary>
/// Interaction logic for NoteTakingIdSelector.xaml
/// </summary>
[AutoView(typeof(IdentifierSelectionViewModel))]
public partial class NoteTakingIdSelector : UserControl, IView<IdentifierSelectionViewModel>, IWinView<IdentifierSelectionViewModel>
{
    /// <summary>
    /// Set only inside BindViewModel; when null, the ViewModel getter consults DataContext.
    /// </summary>
    private IdentifierSelectionViewModel? _boundViewModel;

    public NoteTakingIdSelector()
    {
        InitializeComponent();
    }

    #region IView<IdentifierSelectionViewModel>

    /// <summary>
    /// The fallback path may block on the dispatcher when called from a background thread, and
    /// returns null for any DataContext that is not an IdentifierSelectionViewModel.
    /// </summary>
    public IdentifierSelectionViewModel? ViewModel =>
        _boundViewModel ?? SafeCastDataContext();

    DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

    /// <summary>
    /// Passing null unhooks the old instance and leaves both the field and DataContext null;
    /// passing the same instance again unhooks and rehooks it.
    /// </summary>
    public void BindViewModel(IdentifierSelectionViewModel? viewModel)
    {
        // Remove handlers for old binding.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // WPF dependency properties such as DataContext can be written only on the owning thread,
        // which decides between the direct branch and the Invoke branch.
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
            // The lambda captures the argument, and Dispatcher.Invoke waits for it, so the binding
            // is complete when this method returns.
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
    /// Safely gets the DataContext as <see cref="IdentifierSelectionViewModel"/>.
    /// View ViewModel properties for actual type when safe.
    /// </summary>
    private IdentifierSelectionViewModel? SafeCastDataContext()
    {
        // Reading DataContext from another thread would throw, so the read is marshaled unless the
        // caller already has access.
        if (Dispatcher.CheckAccess())
        {
            return DataContext as IdentifierSelectionViewModel;
        }

        return Dispatcher.Invoke(() => DataContext as IdentifierSelectionViewModel);
    }

    /// <summary>
    /// Non-generic entry point; any IViewModel that is not an IdentifierSelectionViewModel makes
    /// the cast throw InvalidCastException.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel)
    {
        BindViewModel((IdentifierSelectionViewModel?)viewModel);
    }

    /// <summary>
    /// Unsubscribes only from Disposed; _boundViewModel, DataContext and the PropertyChanged
    /// handler are not cleared here.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not IdentifierSelectionViewModel vm) return;
        vm.Disposed -= WhenViewModelDisposed;
    }


    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not IdentifierSelectionViewModel vm) return;
    }

    #endregion

    #region IWinView

    /// <summary>
    /// Each IWinView member passes straight through to the inherited control member of the same
    /// name, so setters must run on the control's thread.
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
    /// Add and remove go directly to the control's events, so the interface keeps no subscriber
    /// list of its own.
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
