/*
 * Code-behind for a WPF user control bound to a CsvMapImportViewModel. BindViewModel drops the
 * subscriptions of whatever ViewModel currently returns, then keeps the new view model in a field,
 * assigns it to DataContext and subscribes to Disposed and PropertyChanged. These steps are
 * marshalled to the control's Dispatcher when they are called off the UI thread. ViewModel
 * resolves from the field first and from a type-checked DataContext second. The IWinView members
 * give interface callers direct access to this control's inherited properties and events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels;


namespace ELBELIA.Alta.Views;

[AutoView(typeof(CsvMapImportViewModel))]
public partial class CsvMapImportView : UserControl, IView<CsvMapImportViewModel>, IWinView<CsvMapImportViewModel>
{
    /// <summary>
    /// Filled only by BindViewModel. A null value makes ViewModel fall back to the DataContext.
    /// </summary>
    private CsvMapImportViewModel? _boundViewModel;

    public CsvMapImportView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// For example, with no BindViewModel call and a CsvMapImportViewModel set as DataContext, this
    /// returns that object. With a DataContext of another type it returns null.
    /// </summary>
    public CsvMapImportViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();
    /// <summary>
    /// The ! operator suppresses only the compiler warning. A null result is still possible.
    /// </summary>
    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel!;

    public void BindViewModel(CsvMapImportViewModel? viewModel)
    {
        // Unsubscribing first keeps handlers from piling up. Binding the same instance twice ends
        // with exactly one handler on each event.
        if (ViewModel is not null)
        {
            ViewModel.Disposed -= WhenViewModelDisposed;
            ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
        }

        // Off the UI thread, the assignment and subscriptions are wrapped in Dispatcher.Invoke,
        // which runs them synchronously on the control's thread before returning.
        if (Dispatcher.CheckAccess())
        {
            _boundViewModel = viewModel;
            DataContext = viewModel;

            if (viewModel is not null)
            {
                viewModel.Disposed += WhenViewModelDisposed;
                viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            }
        }
        else
        {
            Dispatcher.Invoke((Action)(() =>
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;

                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            }));
        }
    }

    /// <summary>
    /// Returns the DataContext cast with as, so a mismatched type yields null instead of throwing.
    /// The read is marshalled to the dispatcher thread when needed.
    /// </summary>
    private CsvMapImportViewModel? SafeCastDataContext()
    {
        if (Dispatcher.CheckAccess())
        {
            return DataContext as CsvMapImportViewModel;
        }

        return Dispatcher.Invoke(() => DataContext as CsvMapImportViewModel);
    }
    
    /// <summary>
    /// A null argument clears the view's binding. A view model of a different type throws
    /// InvalidCastException at the cast.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((CsvMapImportViewModel?)viewModel);

    /// <summary>
    /// Only the Disposed handler is removed, and only when the sender is a CsvMapImportViewModel.
    /// _boundViewModel and the PropertyChanged handler remain set.
    /// </summary>
    private void WhenViewModelDisposed(object? sender, EventArgs e)
    {
        if (sender is not CsvMapImportViewModel viewModel)
        {
            return;
        }

        viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not CsvMapImportViewModel viewModel)
        {
            return;
        }
        
    }
    
    /// <summary>
    /// These explicit IWinView members forward each getter, setter and event accessor unchanged to
    /// the inherited control members.
    /// </summary>
    double IWinView.ActualHeight => base.ActualHeight;
    double IWinView.ActualWidth => base.ActualWidth;
    double IWinView.Height { get => base.Height; set => base.Height = value; }
    System.Windows.HorizontalAlignment IWinView.HorizontalAlignment { get => base.HorizontalAlignment; set => base.HorizontalAlignment = value; }
    bool IWinView.IsFocused => base.IsFocused;
    bool IWinView.IsVisible => base.IsVisible;
    Thickness IWinView.Margin { get => base.Margin; set => base.Margin = value; }
    double IWinView.MaxHeight { get => base.MaxHeight; set => base.MaxHeight = value; }
    double IWinView.MaxWidth { get => base.MaxWidth; set => base.MaxWidth = value; }
    double IWinView.MinHeight { get => base.MinHeight; set => base.MinHeight = value; }
    double IWinView.MinWidth { get => base.MinWidth; set => base.MinWidth = value; }
    object IWinView.Tag { get => base.Tag; set => base.Tag = value; }
    System.Windows.VerticalAlignment IWinView.VerticalAlignment { get => base.VerticalAlignment; set => base.VerticalAlignment = value; }
    System.Windows.Visibility IWinView.Visibility { get => base.Visibility; set => base.Visibility = value; }
    double IWinView.Width { get => base.Width; set => base.Width = value; }
    bool IWinView.IsLoaded => base.IsLoaded;
    event DependencyPropertyChangedEventHandler? IWinView.DataContextChanged { add { base.DataContextChanged += value; } remove { base.DataContextChanged -= value; } }
    event DependencyPropertyChangedEventHandler? IWinView.IsVisibleChanged { add { base.IsVisibleChanged += value; } remove { base.IsVisibleChanged -= value; } }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseDown { add { base.MouseDown += value; } remove { base.MouseDown -= value; } }
    event System.Windows.Input.MouseButtonEventHandler? IWinView.MouseUp { add { base.MouseUp += value; } remove { base.MouseUp -= value; } }
    event RoutedEventHandler? IWinView.Loaded { add { base.Loaded += value; } remove { base.Loaded -= value; } }
}
