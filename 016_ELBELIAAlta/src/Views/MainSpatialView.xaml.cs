/*
 * Code-behind for a WPF user control that shows a SpatialScreenViewModel. BindViewModel unhooks
 * the Disposed and PropertyChanged handlers from the current view model. It then stores the new
 * one in a field and in DataContext on the dispatcher's thread, and hooks the handlers onto it.
 * The ViewModel getter prefers that field and otherwise casts DataContext. The IWinView members
 * forward to the control's own WPF properties and events.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels.Spatial;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for MainSpatialView.xaml
/// </summary>
[AutoView(typeof(SpatialScreenViewModel))]
public partial class MainSpatialView : UserControl, IView<SpatialScreenViewModel>, IWinView<SpatialScreenViewModel>
{
    public MainSpatialView()
    {
        InitializeComponent();
    }

    #region IView interface

    /// <summary>
    /// Set only by BindViewModel; while it is null, ViewModel reads DataContext instead.
    /// </summary>
    private SpatialScreenViewModel _boundViewModel;

    /// <summary>
    /// Returns null when nothing has been bound and DataContext is not a SpatialScreenViewModel.
    /// </summary>
    public SpatialScreenViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(SpatialScreenViewModel viewModel)
    {
        // Detaching runs on the calling thread, before any marshalling. Rebinding the same
        // instance removes and then re-adds its handlers, so they are not subscribed twice.
        if (ViewModel != null)
        {
            // detach existing view model as needed
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext is a dependency property that must be set on the dispatcher's thread. From
        // any other thread, Dispatcher.Invoke blocks until the assignment and subscriptions have
        // run.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;

            // Passing null unbinds: the field and DataContext are cleared and nothing is attached,
            // so ViewModel then returns null.
            if (viewModel != null)
            {
                // attach new view model as needed
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            // ReSharper disable once MethodHasAsyncOverload
            Dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;

                if (viewModel != null)
                {
                    // attach new view model as needed
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }

    /// <summary>
    /// Reading DataContext also needs the dispatcher's thread, so off that thread the cast is
    /// marshalled synchronously.
    /// </summary>
    private SpatialScreenViewModel SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext as SpatialScreenViewModel;
        }

        // ReSharper disable once MethodHasAsyncOverload
        return Dispatcher.Invoke(() => DataContext as SpatialScreenViewModel);
    }

    /// <summary>
    /// A non-null view model of another type throws InvalidCastException here; null passes through
    /// and unbinds.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((SpatialScreenViewModel)viewModel);

    /// <summary>
    /// Only the Disposed handler is removed; the PropertyChanged handler, the field and DataContext
    /// stay until the next BindViewModel.
    /// </summary>
    private void WhenViewModelDisposed(object sender, EventArgs e)
    {
        if (sender is not SpatialScreenViewModel viewModel)
        {
            return;
        }

        // detach as needed
        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if ((sender is not SpatialScreenViewModel viewModel) || (e == null))
        {
            return;
        }
    }

    #endregion

    #region IWinView

    /// <summary>
    /// From here on, each explicit IWinView member reads or writes the control's inherited WPF
    /// members, so interface callers and XAML share the same values.
    /// </summary>
    double IWinView.ActualHeight => ActualHeight;

    double IWinView.ActualWidth => ActualWidth;

    double IWinView.Height
    {
        get => Height;
        set => Height = value;
    }

    HorizontalAlignment IWinView.HorizontalAlignment
    {
        get => HorizontalAlignment;
        set => HorizontalAlignment = value;
    }

    bool IWinView.IsFocused => IsFocused;

    bool IWinView.IsVisible => IsVisible;

    Thickness IWinView.Margin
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

    object IWinView.Tag
    {
        get => Tag;
        set => Tag = value;
    }

    VerticalAlignment IWinView.VerticalAlignment
    {
        get => VerticalAlignment;
        set => VerticalAlignment = value;
    }

    Visibility IWinView.Visibility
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
    /// Handlers are added directly to the control's own events, so removing one through the
    /// interface undoes adding it.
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
