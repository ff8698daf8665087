/*
 * Binds a maps view model to a WPF user control, so the cached reference, the DataContext and the
 * Disposed and PropertyChanged subscriptions always change together. BindViewModel is the single
 * path for rebinding and is also reached through the non-generic interface with a cast.
 * DataContext reads and writes run on the control's dispatcher thread, by a direct call or a
 * blocking Dispatcher.Invoke.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MapsViewModels = ELBELIA.Alta.ViewModels.Maps;


namespace ELBELIA.Alta.Views
{
    [AutoView(typeof(MapsViewModels.MapsViewModel))]
    public partial class MapsScreen : UserControl, IView<MapsViewModels.MapsViewModel>, IWinView<MapsViewModels.MapsViewModel>
    {
        private MapsViewModels.MapsViewModel _boundViewModel;

        #region Constructors
        public MapsScreen()
        {
            InitializeComponent();
        }
        #endregion


        #region IView<T> Interface
        // Explicit Interface
        IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

        // IView<T>.ViewModel accessor
        public MapsViewModels.MapsViewModel ViewModel
        {
            get
            {
                // While no view model has been bound, this returns whatever maps view model the
                // DataContext holds, or null if it holds another type.
                return _boundViewModel ?? SafeCastDataContext();
            }
        }

        // Exposed Methods
        public void BindViewModel(MapsViewModels.MapsViewModel viewModel)
        {
            // Unsubscribe From View Model
            if (ViewModel != null)
            {
                // Removing handlers from the old view model before swapping keeps it from invoking
                // this view after replacement.
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
            }


            // Subscribe to View Model
            if (Dispatcher.CheckAccess())
            {
                // The field and DataContext are assigned together so the getter and the XAML
                // bindings refer to the same instance.
                _boundViewModel = viewModel;
                DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            }
            else Dispatcher.Invoke(() =>
            {
                // Marshalled copy of the branch above for callers off the UI thread; Invoke waits
                // for it to finish.
                _boundViewModel = viewModel;
                DataContext = viewModel;
                if (viewModel is not null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                }
            });
        }

        // Helper Methods
        private MapsViewModels.MapsViewModel SafeCastDataContext()
        {
            if (Dispatcher.CheckAccess())
                return DataContext as MapsViewModels.MapsViewModel;
            else
                return Dispatcher.Invoke(() =>
                {
                    return DataContext as MapsViewModels.MapsViewModel;
                });
        }

        // Explicit Interface
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
        {
            // A null argument clears the binding; any view model that is not a maps view model
            // throws InvalidCastException.
            BindViewModel((MapsViewModels.MapsViewModel)viewModel);
        }

        #endregion



        #region Event Handlers
        private void WhenViewModelDisposed(object sender, EventArgs e)
        {
            // Only the Disposed handler is removed; the cached field still points at the disposed
            // view model until the next bind.
            var viewModel = sender as MapsViewModels.MapsViewModel;
            if (viewModel is null) return;

            // Clean Up
            viewModel.Disposed -= WhenViewModelDisposed;
        }

        private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = sender as MapsViewModels.MapsViewModel;
        }
        #endregion

    }
}
