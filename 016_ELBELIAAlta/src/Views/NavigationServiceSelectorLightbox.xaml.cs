using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for NavigationServiceSelectorLightbox.xaml
/// </summary>
[AutoView(typeof(NavigationServiceSelectorViewModel))]
public partial class NavigationServiceSelectorLightbox : UserControl, IView<NavigationServiceSelectorViewModel>, IWinView<NavigationServiceSelectorViewModel>
{
    /// <summary>
    /// The view model explicitly bound to this view.
    /// </summary>
    private NavigationServiceSelectorViewModel _boundViewModel;

    /// <summary>
    /// Constructor.
    /// </summary>
    public NavigationServiceSelectorLightbox()
    {
        // Perform initialization.
        InitializeComponent();
    }

    /// <summary>
    /// Reference to the backing NavigationServiceSelectorViewModel view model.
    /// </summary>
    public NavigationServiceSelectorViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

    /// <summary>
    /// Same instance as the typed ViewModel property, so it is null when nothing is bound and the
    /// DataContext is not a NavigationServiceSelectorViewModel.
    /// </summary>
    IViewModel DorneBex.Mvvm.IView.ViewModel { get => ViewModel; }

    /// <summary>
    /// Bind a view model to this view.
    /// </summary>
    public void BindViewModel(NavigationServiceSelectorViewModel viewModel)
    {
        // Releae and remove the current view model, if available
        if (ViewModel is not null)
        {
            // Detaching from whatever ViewModel currently resolves to keeps the old instance from
            // calling back into this lightbox, and makes rebinding the same instance leave exactly
            // one subscription.
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Ensure we can access the view, then
        // make the changes
        if (Dispatcher.CheckAccess())
        {
            // Set the view model and data context
            _boundViewModel = viewModel;
            // _boundViewModel is set first so the ViewModel getter returns it directly, and
            // DataContext lets the XAML bindings resolve against it.
            DataContext = viewModel;

            // Setup property watchers, if needed
            if (viewModel is not null)
            {
                // Handlers attach only to a real instance; binding null just clears the lightbox.
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            // Invoke back onto the ui thread
            Dispatcher.Invoke(() =>
            {
                // Set the view model and data context
                _boundViewModel = viewModel;
                // Dispatcher.Invoke is synchronous, so the binding is complete when BindViewModel
                // returns, even from a background thread.
                DataContext = viewModel;

                // Setup property watchers, if needed
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }

    /// <summary>
    /// Attempt to safely expose the data context as the backing view model type.
    /// </summary>
    private NavigationServiceSelectorViewModel SafeCastDataContext()
    {
        // Ensure we can work with the view
        if (Dispatcher.CheckAccess())
        {
            // The "as" cast yields null instead of throwing when the DataContext is another type,
            // such as one inherited from the hosting element.
            return DataContext as NavigationServiceSelectorViewModel;
        }
        else
        {
            // Invoke back onto the ui thread
            return Dispatcher.Invoke(() =>
            {
                // DataContext is a dependency property and may only be read on the thread that
                // owns the view.
                return DataContext as NavigationServiceSelectorViewModel;
            });
        }
    }

    /// <summary>
    /// Setup a view's data context based on the specified ViewModel.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
    {
        // The direct cast throws InvalidCastException for a view model of another type; null
        // passes through and unbinds.
        BindViewModel((NavigationServiceSelectorViewModel)viewModel);
    }

    /// <summary>
    /// Cleanu up once the current ViewModel is disposed of.
    /// </summary>
    private void WhenViewModelDisposed(object sender, EventArgs e)
    {
        // Anything to work with?
        if (sender is not NavigationServiceSelectorViewModel viewModel)
        {
            // Senders of any other type are ignored.
            return;
        }

        // Remove watchers
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    /// <summary>
    /// Finalize any visual updates once a bound ViewModel's property changes.
    /// </summary>
    private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Anything to work with?
        if (sender is not NavigationServiceSelectorViewModel viewModel)
        {
            return;
        }
    }

    #region IWinView Members

    /// <summary>
    /// These explicit members forward to the FrameworkElement ones so the host can size, place and
    /// query the lightbox through the interface alone.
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
    /// <summary>
    /// Tag is never set here, so it holds only what the host assigns.
    /// </summary>
    object IWinView.Tag { get => Tag; set => Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => VerticalAlignment; set => VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => Visibility; set => Visibility = value; }
    double IWinView.Width { get => Width; set => Width = value; }
    bool IWinView.IsLoaded => IsLoaded;

    /// <summary>
    /// Handlers attach directly to the element's own event, so removal must pass the same delegate
    /// that was added.
    /// </summary>
    event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
    {
        add => DataContextChanged += value;
        remove => DataContextChanged -= value;
    }
    event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
    {
        add => IsVisibleChanged += value;
        remove => IsVisibleChanged -= value;
    }
    event MouseButtonEventHandler IWinView.MouseDown
    {
        add => MouseDown += value;
        remove => MouseDown -= value;
    }
    event MouseButtonEventHandler IWinView.MouseUp
    {
        add => MouseUp += value;
        remove => MouseUp -= value;
    }
    event RoutedEventHandler IWinView.Loaded
    {
        add => Loaded += value;
        remove => Loaded -= value;
    }

    #endregion
}
