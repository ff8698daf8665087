/*
 * Serves as the data view for TemplateDataFormViewModel, which the AutoView attribute names, and
 * lets DorneBex code drive the control through IView and IWinView. BindViewModel removes handlers
 * from the current view model, assigns the new one to _boundViewModel and DataContext on the UI
 * thread, and subscribes to its Disposed and PropertyChanged events. Reads of ViewModel prefer the
 * stored instance and otherwise cast DataContext on the dispatcher. The remaining interface
 * members map directly onto inherited WPF element properties and events.
 */
using ELBELIA.Alta.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for HarvestTemplateDataView.xaml
/// </summary>
[AutoView(typeof(TemplateDataFormViewModel))]
public partial class HarvestTemplateDataView : IView<TemplateDataFormViewModel>, IWinView<TemplateDataFormViewModel>
{
    /// <summary>
    /// Holds the instance given to BindViewModel. ViewModel consults DataContext only while this is
    /// null.
    /// </summary>
    private TemplateDataFormViewModel _boundViewModel;

    public HarvestTemplateDataView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets the ViewModel bound to this view.
    /// </summary>
    public TemplateDataFormViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

    /// <summary>
    /// Gets the ViewModel bound to this view.
    /// </summary>
    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;
    
    /// <summary>
    /// Binds the specified ViewModel to this view.
    /// </summary>
    /// <param name="viewModel">The ViewModel to bind.</param>
    public void BindViewModel(TemplateDataFormViewModel viewModel)
    {
        var dispatcher = Dispatcher;

        // Unsubscribing before assigning keeps each view model attached to at most one set of
        // handlers from this view, even when rebinding the same object.
        if (ViewModel != null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // DataContext belongs to the UI thread, so a call from a worker thread is marshalled
        // synchronously rather than queued.
        if (dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;

            // Null clears the binding without attaching anything.
            if (viewModel != null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            dispatcher.Invoke(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;

                if (viewModel != null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }
    }

    /// <summary>
    /// Using the as cast means a DataContext of another type yields null instead of an exception.
    /// </summary>
    private TemplateDataFormViewModel SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
            return DataContext as TemplateDataFormViewModel;
        else
            return Dispatcher.Invoke(() => DataContext as TemplateDataFormViewModel);
    }

    /// <summary>
    /// Null passes the cast and unbinds; a mismatched type throws InvalidCastException.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
        => BindViewModel((TemplateDataFormViewModel)viewModel);

    private void WhenViewModelDisposed(object sender, EventArgs e)
    {
        if (sender is not TemplateDataFormViewModel vm)
            return;
        // Removes only the Disposed handler; PropertyChanged stays attached and the field keeps
        // the reference.
        vm.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The type test is the handler's only action.
        if (sender is not TemplateDataFormViewModel vm)
            return;
    }

    /// <summary>
    /// Read-only members expose the inherited layout results; they are reachable only through
    /// IWinView.
    /// </summary>
    double IWinView.ActualHeight => base.ActualHeight;

    double IWinView.ActualWidth => base.ActualWidth;

    double IWinView.Height
    {
        get => base.Height;
        set => base.Height = value;
    }

    HorizontalAlignment IWinView.HorizontalAlignment
    {
        get => base.HorizontalAlignment;
        set => base.HorizontalAlignment = value;
    }

    bool IWinView.IsFocused => base.IsFocused;

    bool IWinView.IsVisible => base.IsVisible;

    Thickness IWinView.Margin
    {
        get => base.Margin;
        set => base.Margin = value;
    }

    double IWinView.MaxHeight
    {
        get => base.MaxHeight;
        set => base.MaxHeight = value;
    }

    double IWinView.MaxWidth
    {
        get => base.MaxWidth;
        set => base.MaxWidth = value;
    }

    double IWinView.MinHeight
    {
        get => base.MinHeight;
        set => base.MinHeight = value;
    }

    double IWinView.MinWidth
    {
        get => base.MinWidth;
        set => base.MinWidth = value;
    }

    object IWinView.Tag
    {
        get => base.Tag;
        set => base.Tag = value;
    }

    VerticalAlignment IWinView.VerticalAlignment
    {
        get => base.VerticalAlignment;
        set => base.VerticalAlignment = value;
    }

    Visibility IWinView.Visibility
    {
        get => base.Visibility;
        set => base.Visibility = value;
    }

    double IWinView.Width
    {
        get => base.Width;
        set => base.Width = value;
    }

    bool IWinView.IsLoaded => base.IsLoaded;

    /// <summary>
    /// Event accessors forward subscriptions to the element's own events, so a handler added here
    /// fires on the element's notifications.
    /// </summary>
    event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
    {
        add => base.DataContextChanged += value;
        remove => base.DataContextChanged -= value;
    }

    event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
    {
        add => base.IsVisibleChanged += value;
        remove => base.IsVisibleChanged -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown
    {
        add => base.MouseDown += value;
        remove => base.MouseDown -= value;
    }

    event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp
    {
        add => base.MouseUp += value;
        remove => base.MouseUp -= value;
    }

    event RoutedEventHandler IWinView.Loaded
    {
        add => base.Loaded += value;
        remove => base.Loaded -= value;
    }
}
