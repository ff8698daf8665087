using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using ELBELIA.Alta.ViewModels.Maps;

using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
    #region View
    [AutoView(typeof(NewMapStandardPlotIdViewModel))]
    public partial class NewMapStandardPlotIdView : UserControl, IView<NewMapStandardPlotIdViewModel>, IWinView<NewMapStandardPlotIdViewModel>
    {
        /// <summary>
        /// Set only by BindViewModel; until then ViewModel falls back to casting DataContext, so a
        /// view model assigned through XAML DataContext alone is still found.
        /// </summary>
        private NewMapStandardPlotIdViewModel? _boundViewModel;

        #region UI Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="NewMapStandardPlotIdView"/>
        /// </summary>
        public NewMapStandardPlotIdView()
        {
            InitializeComponent();
        }
        #endregion

        #region IView
        /// <summary>
        /// Get the bound view model.
        /// </summary>
        public NewMapStandardPlotIdViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

        /// <summary>
        /// Get the bound typed view model.
        /// </summary>
        IViewModel? DorneBex.Mvvm.IView.ViewModel => ViewModel;

        /// <summary>
        /// Bind the specified view model to this view instance.
        /// </summary>
        /// <param name="viewModel"> The view model to bind to this view instance. </param>
        public void BindViewModel(NewMapStandardPlotIdViewModel? viewModel)
        {
            // Handlers are detached from the previously bound view model before rebinding, so
            // rebinding never leaves the view subscribed to two view models.
            if (ViewModel is not null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }

            // DataContext must be set on the dispatcher thread; the same assignments and
            // subscriptions run either inline or through Dispatcher.Invoke, keeping both paths
            // identical.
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
        /// Handles binding the provided view model regardless of thread access. Always calls code directly.
        /// </summary>
        /// <returns> The view model instance, or null. </returns>
        private NewMapStandardPlotIdViewModel? SafeCastDataContext() => Dispatcher.CheckAccess() ? DataContext as NewMapStandardPlotIdViewModel : Dispatcher.Invoke(() => DataContext as NewMapStandardPlotIdViewModel);

        /// <summary>
        /// Bind the specified view model to this view instance.
        /// </summary>
        /// <param name="viewModel"> The view model to bind to this view instance. </param>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel? viewModel) => BindViewModel((NewMapStandardPlotIdViewModel?)viewModel);
        #endregion

        #region View Model Events
        /// <summary>
        /// Only detaches this handler; the view keeps its reference in _boundViewModel and
        /// DataContext after disposal.
        /// </summary>
        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not NewMapStandardPlotIdViewModel viewModel)
            {
                return;
            }

            viewModel.Disposed -= WhenViewModelDisposed;
        }

        /// <summary>
        /// Only filters the sender type; no property currently triggers any view update.
        /// </summary>
        private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not NewMapStandardPlotIdViewModel viewModel)
            {
                return;
            }

        }
        #endregion
    }
    #endregion
}
