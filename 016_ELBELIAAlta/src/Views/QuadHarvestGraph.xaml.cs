/*
 * Hosts a GraphContainerViewModel and exposes the control through the DorneBex view interfaces.
 * BindViewModel detaches handlers from the current view model. On the UI thread it then stores the
 * new one in both a field and DataContext and subscribes to its Disposed and PropertyChanged
 * events. Calls from other threads go through Dispatcher.Invoke, which blocks until the UI thread
 * has run them. The ViewModel property prefers the stored field and otherwise reads DataContext,
 * so a view model supplied only through DataContext is still reported.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
  [AutoView(typeof(GraphContainerViewModel))]
  public partial class QuadHarvestGraph : IView<GraphContainerViewModel>, IWinView<GraphContainerViewModel>
  {
    /// <summary>
    /// Set only by BindViewModel; while it is null, ViewModel falls back to DataContext.
    /// </summary>
    private GraphContainerViewModel _boundViewModel;

    public QuadHarvestGraph() { InitializeComponent(); }

    /// <summary>
    /// Returns null when nothing was bound and DataContext is not a GraphContainerViewModel.
    /// </summary>
    public GraphContainerViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

    IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

    public void BindViewModel(GraphContainerViewModel viewModel)
    {
      // Unsubscribing before rebinding keeps the old view model's events from still reaching this
      // view. Removing a handler that was never added is a no-op.
      if (ViewModel != null)
      {
        ViewModel.Disposed               -= WhenViewModelDisposed;
        ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
      }

      // DataContext is a dependency property and may only be set on the dispatcher's thread, which
      // is why both branches repeat the same assignments.
      if (Dispatcher.CheckAccess())
      {
        _boundViewModel = viewModel;
        DataContext     = viewModel;

        if (viewModel != null)
        {
          viewModel.Disposed               += WhenViewModelDisposed;
          viewModel.PropertyChanged += WhenViewModelPropertyChanged;
        }
      }
      else
        Dispatcher.Invoke(() =>
                          {
                            _boundViewModel = viewModel;
                            DataContext     = viewModel;

                            if (viewModel != null)
                            {
                              viewModel.Disposed               += WhenViewModelDisposed;
                              viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                            }
                          });
    }

    /// <summary>
    /// Reading DataContext also needs the UI thread, so other threads wait on Dispatcher.Invoke for
    /// the cast result.
    /// </summary>
    private GraphContainerViewModel SafeCastDataContext()
    {
      if (Dispatcher.CheckAccess())
        return DataContext as GraphContainerViewModel;

      return Dispatcher.Invoke(() => DataContext as GraphContainerViewModel);
    }

    /// <summary>
    /// The cast throws InvalidCastException for any other view model type; null passes through and
    /// clears the binding.
    /// </summary>
    void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) { BindViewModel((GraphContainerViewModel)viewModel); }

    /// <summary>
    /// Removes this handler from the view model that raised the event, so it is not called again.
    /// </summary>
    private void WhenViewModelDisposed(object sender, EventArgs e)
    {
      if (!(sender is GraphContainerViewModel viewModel)) return;
      viewModel.Disposed -= WhenViewModelDisposed;
    }

    private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(sender is GraphContainerViewModel viewModel)) return;
    }

    /// <summary>
    /// Each explicit IWinView member forwards to the inherited element member of the same name, so
    /// interface callers read and set the values that WPF layout uses.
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
    /// Add and remove are forwarded to the inherited events, so handlers registered through
    /// IWinView are attached to the element itself.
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

    event MouseButtonEventHandler IWinView.MouseDown
    {
      add => base.MouseDown += value;
      remove => base.MouseDown -= value;
    }

    event MouseButtonEventHandler IWinView.MouseUp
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
}
