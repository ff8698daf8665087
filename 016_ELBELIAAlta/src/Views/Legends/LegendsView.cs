/*
 * Three WPF legend controls follow one pattern, each tied to one view model type through the
 * AutoView attribute. A caller attaches a view model with BindViewModel. That records it in a
 * field, makes it the DataContext for XAML bindings, and subscribes to its Disposed and
 * PropertyChanged events. The ViewModel property reads that field first and falls back to casting
 * the DataContext. Every read or write of DataContext runs on the control's Dispatcher thread,
 * marshalled there when the call comes from another thread. The IWinView region forwards a fixed
 * set of layout, state and event members to the underlying UserControl.
 */
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Legends;

[AutoView(typeof(CurrentTraitLegendViewModel))]
public partial class CurrentTraitLegendView : UserControl, IView<CurrentTraitLegendViewModel>, IWinView<CurrentTraitLegendViewModel>
{
    /// <summary>
    /// Builds the visual tree declared in the paired XAML. No view model is bound yet, so ViewModel
    /// stays null until BindViewModel runs or a CurrentTraitLegendViewModel reaches the control as
    /// its DataContext, for example inherited from a parent element.
    /// </summary>
    public CurrentTraitLegendView()
    {
        this.InitializeComponent();
    }
    /// <summary>
    /// Prefers the instance recorded by BindViewModel. Only when none was recorded does it cast the
    /// DataContext, so a DataContext of another type, or none, yields null instead of throwing.
    /// </summary>
    public CurrentTraitLegendViewModel? ViewModel => this._boundViewModel ?? this.SafeCastDataContext();

#region IView

    /// <summary>
    /// The non-generic interface sees the same instance as the typed property, including null when
    /// nothing is bound.
    /// </summary>
    IViewModel DorneBex.Mvvm.IView.ViewModel => this.ViewModel;
    /// <summary>
    /// Written only inside BindViewModel on the Dispatcher thread, and consulted first by the
    /// ViewModel property.
    /// </summary>
    private CurrentTraitLegendViewModel? _boundViewModel;
    public void BindViewModel(CurrentTraitLegendViewModel viewModel)
    {
        // Unhooks the previous view model before switching, so it no longer notifies this control.
        // Reading ViewModel here may itself hop to the Dispatcher through SafeCastDataContext.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }
        // DataContext is a dependency property owned by the control's thread, so setting it from
        // another thread would raise InvalidOperationException. CheckAccess skips the dispatch
        // when already on that thread.
        if (this.Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            this.DataContext = viewModel;
            // Passing null clears the field and the DataContext and subscribes nothing, after
            // which ViewModel returns null.
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            // Invoke blocks the calling thread until the delegate has run, so the binding is
            // complete when BindViewModel returns. The steps mirror the same-thread branch.
            this.Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                this.DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }
    /// <summary>
    /// Reads DataContext on the Dispatcher thread, synchronously through Invoke when called from
    /// elsewhere. The as-cast turns a mismatched type into null.
    /// </summary>
    private CurrentTraitLegendViewModel? SafeCastDataContext()
    {
        if (this.Dispatcher.CheckAccess())
        {
            return this.DataContext as CurrentTraitLegendViewModel;
        }
        else
        {
            return this.Dispatcher.Invoke(() => this.DataContext as CurrentTraitLegendViewModel);
        }
    }
    /// <summary>
    /// The explicit cast throws InvalidCastException for a view model of another type, while null
    /// passes through the cast and clears the binding.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => this.BindViewModel((CurrentTraitLegendViewModel)viewModel);
    /// <summary>
    /// Detaches only the Disposed handler and leaves the field and DataContext as they are.
    /// ViewModel therefore keeps returning the disposed instance until BindViewModel is called
    /// again.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        // Ignores senders that are not a CurrentTraitLegendViewModel, including a null sender.
        if (sender is not CurrentTraitLegendViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }
    private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
    }

#endregion

#region IWinView

    /// <summary>
    /// These explicit IWinView members forward each read, write, add and remove straight to the
    /// inherited control members. Code holding only the interface therefore changes this control's
    /// real size, alignment, visibility and input handling.
    /// </summary>
    double IWinView.ActualHeight => this.ActualHeight;
    double IWinView.ActualWidth => this.ActualWidth;
    double IWinView.Height { get => this.Height; set => this.Height = value; }
    HorizontalAlignment IWinView.HorizontalAlignment { get => this.HorizontalAlignment; set => this.HorizontalAlignment = value; }
    bool IWinView.IsFocused => this.IsFocused;
    bool IWinView.IsVisible => this.IsVisible;
    Thickness IWinView.Margin { get => this.Margin; set => this.Margin = value; }
    double IWinView.MaxHeight { get => this.MaxHeight; set => this.MaxHeight = value; }
    double IWinView.MaxWidth { get => this.MaxWidth; set => this.MaxWidth = value; }
    double IWinView.MinHeight { get => this.MinHeight; set => this.MinHeight = value; }
    double IWinView.MinWidth { get => this.MinWidth; set => this.MinWidth = value; }
    object IWinView.Tag { get => this.Tag; set => this.Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => this.VerticalAlignment; set => this.VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => this.Visibility; set => this.Visibility = value; }
    double IWinView.Width { get => this.Width; set => this.Width = value; }
    /// <summary>
    /// Handlers attach to the control's own events, so removing one through the interface needs the
    /// same delegate that was added.
    /// </summary>
    event DependencyPropertyChangedEventHandler? IWinView.DataContextChanged { add => this.DataContextChanged += value; remove => this.DataContextChanged -= value; }
    event DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged { add => this.IsVisibleChanged += value; remove => this.IsVisibleChanged -= value; }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseDown { add => this.MouseDown += value; remove => this.MouseDown -= value; }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseUp { add => this.MouseUp += value; remove => this.MouseUp -= value; }
    event RoutedEventHandler IWinView.Loaded { add => this.Loaded += value; remove => this.Loaded -= value; }
    bool IWinView.IsLoaded => this.IsLoaded;

#endregion
}

[AutoView(typeof(IdentifierFilterLegendViewModel))]
public partial class IdentifierFilterLegendView : UserControl, IView<IdentifierFilterLegendViewModel>, IWinView<IdentifierFilterLegendViewModel>
{
    /// <summary>
    /// Same construction and binding rules as CurrentTraitLegendView, specialised for
    /// IdentifierFilterLegendViewModel.
    /// </summary>
    public IdentifierFilterLegendView()
    {
        this.InitializeComponent();
    }
    /// <summary>
    /// Uses the bound field first, then an as-cast of DataContext. It is null when neither holds an
    /// IdentifierFilterLegendViewModel.
    /// </summary>
    public IdentifierFilterLegendViewModel? ViewModel => this._boundViewModel ?? this.SafeCastDataContext();

#region IView

    IViewModel DorneBex.Mvvm.IView.ViewModel => this.ViewModel;
    private IdentifierFilterLegendViewModel? _boundViewModel;
    /// <summary>
    /// Detaches the old view model's handlers, then on the Dispatcher thread records the new one,
    /// sets DataContext and subscribes. Null clears both.
    /// </summary>
    public void BindViewModel(IdentifierFilterLegendViewModel viewModel)
    {
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }
        if (this.Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            this.DataContext = viewModel;
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            this.Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                this.DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }
    private IdentifierFilterLegendViewModel? SafeCastDataContext()
    {
        if (this.Dispatcher.CheckAccess())
        {
            return this.DataContext as IdentifierFilterLegendViewModel;
        }
        else
        {
            return this.Dispatcher.Invoke(() => this.DataContext as IdentifierFilterLegendViewModel);
        }
    }
    /// <summary>
    /// Throws InvalidCastException for any view model that is not an
    /// IdentifierFilterLegendViewModel.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => this.BindViewModel((IdentifierFilterLegendViewModel)viewModel);
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        // Non-matching senders are skipped. For a match only the Disposed handler is removed, so
        // ViewModel still returns the disposed instance until rebinding.
        if (sender is not IdentifierFilterLegendViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }
    private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
    }

#endregion

#region IWinView

    /// <summary>
    /// Forwards to the inherited control members, exactly as in the other legend views.
    /// </summary>
    double IWinView.ActualHeight => this.ActualHeight;
    double IWinView.ActualWidth => this.ActualWidth;
    double IWinView.Height { get => this.Height; set => this.Height = value; }
    HorizontalAlignment IWinView.HorizontalAlignment { get => this.HorizontalAlignment; set => this.HorizontalAlignment = value; }
    bool IWinView.IsFocused => this.IsFocused;
    bool IWinView.IsVisible => this.IsVisible;
    Thickness IWinView.Margin { get => this.Margin; set => this.Margin = value; }
    double IWinView.MaxHeight { get => this.MaxHeight; set => this.MaxHeight = value; }
    double IWinView.MaxWidth { get => this.MaxWidth; set => this.MaxWidth = value; }
    double IWinView.MinHeight { get => this.MinHeight; set => this.MinHeight = value; }
    double IWinView.MinWidth { get => this.MinWidth; set => this.MinWidth = value; }
    object IWinView.Tag { get => this.Tag; set => this.Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => this.VerticalAlignment; set => this.VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => this.Visibility; set => this.Visibility = value; }
    double IWinView.Width { get => this.Width; set => this.Width = value; }
    event DependencyPropertyChangedEventHandler? IWinView.DataContextChanged { add => this.DataContextChanged += value; remove => this.DataContextChanged -= value; }
    event DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged { add => this.IsVisibleChanged += value; remove => this.IsVisibleChanged -= value; }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseDown { add => this.MouseDown += value; remove => this.MouseDown -= value; }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseUp { add => this.MouseUp += value; remove => this.MouseUp -= value; }
    event RoutedEventHandler IWinView.Loaded { add => this.Loaded += value; remove => this.Loaded -= value; }
    bool IWinView.IsLoaded => this.IsLoaded;

#endregion
}

[AutoView(typeof(NavigationSpatialLegendViewModel))]
public partial class NavigationSpatialLegendView : UserControl, IView<NavigationSpatialLegendViewModel>, IWinView<NavigationSpatialLegendViewModel>
{
    /// <summary>
    /// Loads the XAML-defined tree. Binding follows the same steps as the other two legend views.
    /// </summary>
    public NavigationSpatialLegendView()
    {
        this.InitializeComponent();
    }
    /// <summary>
    /// Resolved the same way: the bound field, then a cast DataContext, else null.
    /// </summary>
    public NavigationSpatialLegendViewModel? ViewModel => this._boundViewModel ?? this.SafeCastDataContext();

#region IView

    IViewModel DorneBex.Mvvm.IView.ViewModel => this.ViewModel;
    private NavigationSpatialLegendViewModel? _boundViewModel;
    public void BindViewModel(NavigationSpatialLegendViewModel viewModel)
    {
        // Unsubscribing first keeps a replaced view model from still calling into this control.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }
        // Branching on CheckAccess keeps every DataContext write on the control's owning thread.
        if (this.Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            this.DataContext = viewModel;
            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            this.Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                this.DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }
    /// <summary>
    /// Blocks on Dispatcher.Invoke when called off the UI thread, so the caller gets the current
    /// DataContext synchronously.
    /// </summary>
    private NavigationSpatialLegendViewModel? SafeCastDataContext()
    {
        if (this.Dispatcher.CheckAccess())
        {
            return this.DataContext as NavigationSpatialLegendViewModel;
        }
        else
        {
            return this.Dispatcher.Invoke(() => this.DataContext as NavigationSpatialLegendViewModel);
        }
    }
    /// <summary>
    /// A view model of another type fails the cast with InvalidCastException before any handler is
    /// touched.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => this.BindViewModel((NavigationSpatialLegendViewModel)viewModel);
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        // Senders of any other type, or null, are ignored.
        if (sender is not NavigationSpatialLegendViewModel viewModel) return;
        viewModel.Disposed -= WhenViewModelDisposed;
    }
    private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
    }

#endregion

#region IWinView

    /// <summary>
    /// Interface-facing forwards: values set here change the control itself.
    /// </summary>
    double IWinView.ActualHeight => this.ActualHeight;
    double IWinView.ActualWidth => this.ActualWidth;
    double IWinView.Height { get => this.Height; set => this.Height = value; }
    HorizontalAlignment IWinView.HorizontalAlignment { get => this.HorizontalAlignment; set => this.HorizontalAlignment = value; }
    bool IWinView.IsFocused => this.IsFocused;
    bool IWinView.IsVisible => this.IsVisible;
    Thickness IWinView.Margin { get => this.Margin; set => this.Margin = value; }
    double IWinView.MaxHeight { get => this.MaxHeight; set => this.MaxHeight = value; }
    double IWinView.MaxWidth { get => this.MaxWidth; set => this.MaxWidth = value; }
    double IWinView.MinHeight { get => this.MinHeight; set => this.MinHeight = value; }
    double IWinView.MinWidth { get => this.MinWidth; set => this.MinWidth = value; }
    object IWinView.Tag { get => this.Tag; set => this.Tag = value; }
    VerticalAlignment IWinView.VerticalAlignment { get => this.VerticalAlignment; set => this.VerticalAlignment = value; }
    Visibility IWinView.Visibility { get => this.Visibility; set => this.Visibility = value; }
    double IWinView.Width { get => this.Width; set => this.Width = value; }
    event DependencyPropertyChangedEventHandler? IWinView.DataContextChanged { add => this.DataContextChanged += value; remove => this.DataContextChanged -= value; }
    event DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged { add => this.IsVisibleChanged += value; remove => this.IsVisibleChanged -= value; }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseDown { add => this.MouseDown += value; remove => this.MouseDown -= value; }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseUp { add => this.MouseUp += value; remove => this.MouseUp -= value; }
    /// <summary>
    /// WPF raises Loaded when it loads the control into a tree. A handler added after that point
    /// does not see the earlier event, so callers can check IsLoaded below.
    /// </summary>
    event RoutedEventHandler IWinView.Loaded { add => this.Loaded += value; remove => this.Loaded -= value; }
    bool IWinView.IsLoaded => this.IsLoaded;

#endregion
}
