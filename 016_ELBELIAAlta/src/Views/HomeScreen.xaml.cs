/*
 * Code-behind for the WPF home screen control, which presents a HomeScreenViewModel through the
 * DorneBex IView and IWinView contracts. A caller hands the view model to BindViewModel, which
 * unhooks the previous view model's events and then sets the field, DataContext and new
 * subscriptions on the dispatcher thread. When nothing has been bound, ViewModel falls back to
 * whatever DataContext holds if it has the right type. The IWinView region maps each interface
 * property and event onto the inherited WPF member of the same name.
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
    [AutoView(typeof(HomeScreenViewModel))]
    public partial class HomeScreen : UserControl, IView<HomeScreenViewModel>, IWinView<HomeScreenViewModel>
    {
        /// <summary>
        /// Holds the view model passed to BindViewModel. It takes precedence over DataContext when
        /// ViewModel is read.
        /// </summary>
        private HomeScreenViewModel _boundViewModel;

        /// <summary>
        ///  Default C-tor
        /// </summary>
        public HomeScreen()
        {
            InitializeComponent();
        }

        #region IView<HomeScreenViewModel>
        /// <summary>
        /// The null-coalescing order matters: a bound view model wins even if DataContext has since
        /// changed, and only a null field triggers the DataContext lookup.
        /// </summary>
        public HomeScreenViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        public void BindViewModel(HomeScreenViewModel viewModel)
        {
            // The previous instance is found through the ViewModel getter, so a view model that
            // only came from DataContext is also unhooked.
            if (ViewModel is not null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }

            // Setting a dependency property from a non-owner thread throws, so off-thread calls
            // are marshalled synchronously and the two branches do the same work.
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

                    // Passing null leaves the control unbound, with no handlers attached and an
                    // empty DataContext.
                    if (viewModel is not null)
                    {
                        viewModel.Disposed += WhenViewModelDisposed;
                        viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                    }
                });
            }
        }

        /// <summary>
        /// Returns null rather than throwing when DataContext is empty or holds another type.
        /// </summary>
        private HomeScreenViewModel SafeCastDataContext()
        {
            if (Dispatcher.CheckAccess())
                return DataContext as HomeScreenViewModel;

            return Dispatcher.Invoke(() => DataContext as HomeScreenViewModel);
        }
        /// <summary>
        /// The cast rejects a view model of the wrong type with InvalidCastException. A null
        /// argument unbinds the control.
        /// </summary>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((HomeScreenViewModel)viewModel);

        /// <summary>
        /// Unhooks the Disposed handler from the view model that raised it. The PropertyChanged
        /// subscription and _boundViewModel are left unchanged.
        /// </summary>
        void WhenViewModelDisposed(object sender, EventArgs e)
        {
            if (sender is not HomeScreenViewModel viewModel) return;

            viewModel.Disposed -= WhenViewModelDisposed;
        }

        void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not HomeScreenViewModel viewModel) return;
        }
        #endregion

        #region IWinView
        /// <summary>
        /// Each property is a pass-through to the WPF element, so values set through IWinView take
        /// effect on this control directly.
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
        /// Handlers added through IWinView land on the control's own routed or dependency-property
        /// events.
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
