/*
 * Hosts the plot selection UI for a PlotSelectorViewModel and adapts it to the view interfaces of
 * DorneBex and of this program. BindViewModel is the entry point: it detaches this view's handlers
 * from the model that ViewModel currently reports. Then, on the UI thread, it stores the new
 * model, makes it the DataContext and subscribes to its Disposed and PropertyChanged events.
 * ViewModel returns the explicitly bound model or, failing that, DataContext when it holds a
 * PlotSelectorViewModel. The IWinView members pass straight through to the matching UserControl
 * properties and events.
 */
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using DorneBex.Wpf.Views;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for PlotSelector.xaml
    /// </summary>
    [AutoView(typeof(PlotSelectorViewModel))]
    public partial class PlotSelector : UserControl, IView<PlotSelectorViewModel>, IWinView<PlotSelectorViewModel>, ELBELIA.Alta.Views.IView
    {
        public PlotSelector()
        {
            InitializeComponent();
           
        }

        #region IView

        /// <summary>
        /// Set only by BindViewModel and preferred over DataContext when reading ViewModel.
        /// </summary>
        private PlotSelectorViewModel? _boundViewModel = null;
        /// <summary>
        /// Gets the bound view model
        /// </summary>
        public PlotSelectorViewModel ViewModel
        {
            get
            {
                // Can still be null when nothing was bound and DataContext is not a
                // PlotSelectorViewModel, despite the non-nullable type.
                return _boundViewModel ?? SafeCastDataContext();
            }
        }

        /// <summary>
        /// Gets the ViewModel as an IViewModel for IView implementation
        /// </summary>
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        /// <summary>
        /// Binds the specified view model to the current view.
        /// </summary>
        /// <param name="viewModel">The view model to bind.</param>
        public void BindViewModel(PlotSelectorViewModel? viewModel)
        {
            // Unsubscribes from whatever ViewModel reports, which may be a model that was only set
            // as DataContext; this step runs on the calling thread.
            if (ViewModel is not null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }

            // DataContext is a dependency property and may be set only on the control's own
            // thread; passing null clears both the field and DataContext and subscribes nothing.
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
                // Same steps as above, marshalled to the UI thread; Invoke blocks, so binding is
                // complete when BindViewModel returns.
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
        /// Reads DataContext on the dispatcher thread, blocking the caller until the read
        /// completes.
        /// </summary>
        private PlotSelectorViewModel? SafeCastDataContext()
        {
            if (Dispatcher.CheckAccess())
            {
                return DataContext as PlotSelectorViewModel;
            }
            else
            {
                return Dispatcher.Invoke(() =>
                {
                    return DataContext as PlotSelectorViewModel;
                });
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException for any model that is not a PlotSelectorViewModel,
        /// while null passes through and clears the binding.
        /// </summary>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((PlotSelectorViewModel?)viewModel);

        /// <summary>
        /// Handles the ViewModel Disposed event
        /// </summary>
        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not PlotSelectorViewModel viewModel)
            {
                // This really shouldn't happen
                return;
            }

            // Only the Disposed handler is removed; PropertyChanged stays subscribed, and the
            // model remains the DataContext and the bound model until BindViewModel is called
            // again.
            viewModel.Disposed -= WhenViewModelDisposed;
        }

        private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not PlotSelectorViewModel viewModel)
            { 
                // This really shouldn't happen
                return; 
            }
        }

        #endregion

        #region IWinView

        /// <inheritdoc />
        double IWinView.ActualHeight
        {
            // Each IWinView member is an explicit implementation, reachable only through the
            // interface, and forwards to the same-named member, so setting a value through the
            // interface changes the control itself.
            get { return ActualHeight; }
        }

        /// <inheritdoc />
        double IWinView.ActualWidth
        {
            get { return ActualWidth; }
        }

        /// <inheritdoc />
        double IWinView.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        /// <inheritdoc />
        HorizontalAlignment IWinView.HorizontalAlignment
        {
            get { return HorizontalAlignment; }
            set { HorizontalAlignment = value; }
        }

        /// <inheritdoc />
        bool IWinView.IsFocused
        {
            get { return IsFocused; }
        }

        /// <inheritdoc />
        bool IWinView.IsVisible
        {
            get { return IsVisible; }
        }

        /// <inheritdoc />
        Thickness IWinView.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }

        /// <inheritdoc />
        double IWinView.MaxHeight
        {
            get { return MaxHeight; }
            set { MaxHeight = value; }
        }

        /// <inheritdoc />
        double IWinView.MaxWidth
        {
            get { return MaxWidth; }
            set { MaxWidth = value; }
        }

        /// <inheritdoc />
        double IWinView.MinHeight
        {
            get { return MinHeight; }
            set { MinHeight = value; }
        }

        /// <inheritdoc />
        double IWinView.MinWidth
        {
            get { return MinWidth; }
            set { MinWidth = value; }
        }

        /// <inheritdoc />
        object? IWinView.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        /// <inheritdoc />
        VerticalAlignment IWinView.VerticalAlignment
        {
            get { return VerticalAlignment; }
            set { VerticalAlignment = value; }
        }

        /// <inheritdoc />
        Visibility IWinView.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        /// <inheritdoc />
        double IWinView.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        /// <inheritdoc />
        bool IWinView.IsLoaded
        {
            get { return IsLoaded; }
        }

        /// <inheritdoc />
        event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
        {
            // The event accessors attach handlers directly to the control's WPF events, so
            // handlers receive the control as sender and must be removed with the same delegate.
            add { DataContextChanged += value; }
            remove { DataContextChanged -= value; }
        }

        /// <inheritdoc />
        event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
        {
            add { IsVisibleChanged += value; }
            remove { IsVisibleChanged -= value; }
        }

        /// <inheritdoc />
        event MouseButtonEventHandler IWinView.MouseDown
        {
            add { MouseDown += value; }
            remove { MouseDown -= value; }
        }

        /// <inheritdoc />
        event MouseButtonEventHandler IWinView.MouseUp
        {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }

        /// <inheritdoc />
        event RoutedEventHandler IWinView.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }

        #endregion
    }
}
