/*
 * Code-behind for a WPF settings control whose data context is a HeatMapSpatialSettingsViewModel,
 * exposed through the DorneBex view interfaces. BindViewModel is the entry point: it detaches
 * handlers from the current view model, then stores the new one in _boundViewModel and DataContext
 * on the UI thread, using Dispatcher.Invoke when called from another thread. The ViewModel getter
 * prefers the stored field and otherwise casts DataContext, so a context set in XAML or inherited
 * from a parent still counts. Every IWinView member forwards straight to the matching UserControl
 * member.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.Spatial;

namespace ELBELIA.Alta.Views
{
    [AutoView(typeof(HeatMapSpatialSettingsViewModel))]
    public partial class HeatMapSpatialSettingsView : UserControl, IView<HeatMapSpatialSettingsViewModel>, IWinView<HeatMapSpatialSettingsViewModel>
    {
        /// <summary>
        /// Set only by BindViewModel. It is null until the first bind or after binding null, and
        /// then ViewModel reads DataContext instead.
        /// </summary>
        private HeatMapSpatialSettingsViewModel _boundViewModel;

        public HeatMapSpatialSettingsView()
        {
            InitializeComponent();
        }

        #region IView<HeatMapSpatialSettingsViewModel>
        /// <summary>
        /// Example: with nothing bound and a parent's DataContext holding a matching view model,
        /// this returns that inherited object. After BindViewModel(vm) it returns vm even if
        /// DataContext is later replaced elsewhere.
        /// </summary>
        public HeatMapSpatialSettingsViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        public void BindViewModel(HeatMapSpatialSettingsViewModel viewModel)
        {
            // Detaching before attaching means rebinding, even to the same instance, leaves a
            // single subscription per event instead of stacking them.
            if (ViewModel is not null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }

            // DataContext may only be set on the thread that owns the control. Dispatcher.Invoke
            // blocks the caller until the assignment and subscriptions have run.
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
        /// The 'as' cast yields null for a missing or differently typed data context instead of
        /// throwing.
        /// </summary>
        private HeatMapSpatialSettingsViewModel SafeCastDataContext()
        {
            if (Dispatcher.CheckAccess())
                return DataContext as HeatMapSpatialSettingsViewModel;

            return Dispatcher.Invoke(() => DataContext as HeatMapSpatialSettingsViewModel);
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException for another view model type, while null
        /// passes through and clears the binding.
        /// </summary>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((HeatMapSpatialSettingsViewModel)viewModel);
           
        /// <summary>
        /// Only the Disposed subscription is removed here. Senders of other types are ignored.
        /// </summary>
        void WhenViewModelDisposed(object sender, EventArgs e)
        {
            if (sender is not HeatMapSpatialSettingsViewModel viewModel) return;
            
            viewModel.Disposed -= WhenViewModelDisposed;
        }

        void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not HeatMapSpatialSettingsViewModel viewModel) return;
        }
        #endregion
        #region IWinView

        /// <summary>
        /// Explicit implementations let code holding an IWinView read and set this control's layout
        /// and state without knowing its concrete type.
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
        /// The add and remove accessors forward to the control's own event, so a handler attached
        /// through IWinView must also be removed through it or directly from the control.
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
