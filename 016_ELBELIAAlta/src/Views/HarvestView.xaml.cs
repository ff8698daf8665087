/*
 * Hosts the main harvest screen for a HarvestViewModel and makes it usable through the DorneBex
 * IView and IWinView interfaces. A CycleTabRowHeight dependency property is switched between
 * proportional and one-pixel sizing as the cycle data tab becomes visible or not. BindViewModel
 * swaps handlers from the old view model to the new one. It also assigns _boundViewModel and
 * DataContext on the dispatcher thread. The IWinView region relays layout properties and events to
 * the UserControl itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.Views
{
    [AutoView(typeof(HarvestViewModel))]
    public partial class HarvestView : UserControl, IView<HarvestViewModel>, IWinView<HarvestViewModel>
    {
        /// <summary>
        /// Explicitly bound view model, set only in BindViewModel. While null, ViewModel reads
        /// DataContext, which may be inherited from a parent.
        /// </summary>
        private HarvestViewModel _boundViewModel;

        public HarvestView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrapper only calls GetValue and SetValue; WPF bindings and styles go to the
        /// dependency property directly, so logic placed here would be skipped.
        /// </summary>
        public GridLength CycleTabRowHeight
        {
            get => (GridLength)GetValue(CycleTabRowHeightProperty);
            set => SetValue(CycleTabRowHeightProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so there are no change callbacks or coercion.
        /// </summary>
        static public DependencyProperty CycleTabRowHeightProperty = DependencyProperty.Register(
            nameof(CycleTabRowHeight),
            typeof(GridLength),
            typeof(HarvestView)
        );

        /// <summary>
        /// Reacts to a visibility change on the cycle data tab. Visible gives the row 1*, a share
        /// of the remaining space; Hidden or Collapsed gives it a fixed 1 pixel. A new value that
        /// is not a Visibility changes nothing.
        /// </summary>
        private void OnCycleDataTabVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Visibility visibility)
            {
                if (visibility == Visibility.Visible)
                    CycleTabRowHeight = new GridLength(1, GridUnitType.Star);
                else
                    CycleTabRowHeight = new GridLength(1, GridUnitType.Pixel);

            }
        }

        #region IView<HarvestViewModel>
        public HarvestViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        public void BindViewModel(HarvestViewModel viewModel)
        {
            // Handlers leave the outgoing view model first, so rebinding never stacks duplicate
            // subscriptions.
            if (ViewModel is not null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }

            // Assignment happens on the UI thread, inline or via a blocking Invoke, so DataContext
            // is never set from another thread.
            if (Dispatcher.CheckAccess())
            {
                _boundViewModel = viewModel;
                DataContext = viewModel;

                // A null argument clears the view and subscribes to nothing.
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
        /// Reads DataContext on its own thread and returns null for an empty or differently typed
        /// value.
        /// </summary>
        private HarvestViewModel SafeCastDataContext()
        {
            if (Dispatcher.CheckAccess())
                return DataContext as HarvestViewModel;

            return Dispatcher.Invoke(() => DataContext as HarvestViewModel);
        }
        /// <summary>
        /// A non-null argument that is not a HarvestViewModel throws InvalidCastException; null
        /// unbinds.
        /// </summary>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((HarvestViewModel)viewModel);

        void WhenViewModelDisposed(object sender, EventArgs e)
        {
            if (sender is not HarvestViewModel viewModel) return;

            // Only the Disposed subscription is removed; the field and DataContext are left as
            // they are.
            viewModel.Disposed -= WhenViewModelDisposed;
        }

        void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Performs only the sender type check.
            if (sender is not HarvestViewModel viewModel) return;
        }
        #endregion

        #region IWinView
        /// <summary>
        /// Each explicit member reads or writes the UserControl's own property, reachable only
        /// through an IWinView reference.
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
        object IWinView.Tag { get => Tag; set => Tag = value; }
        VerticalAlignment IWinView.VerticalAlignment { get => VerticalAlignment; set => VerticalAlignment = value; }
        Visibility IWinView.Visibility { get => Visibility; set => Visibility = value; }
        double IWinView.Width { get => Width; set => Width = value; }

        bool IWinView.IsLoaded => IsLoaded;

        /// <summary>
        /// Subscriptions made through the interface land on the control's own events, so removal
        /// must pass the same delegate.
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
        event RoutedEventHandler IWinView.Loaded
        {
            add => Loaded += value;
            remove => Loaded -= value;
        }
        #endregion
    }
}
