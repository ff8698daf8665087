using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using ELBELIA.Alta.Services;
using ELBELIA.Alta.ViewModels;

#nullable enable

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// A user control for the <see cref="YieldSpatialSettingsViewModel"/>.
    /// </summary>
    [AutoView(typeof(YieldSpatialSettingsViewModel))]
    public partial class YieldSpatialSettingsView : IView<YieldSpatialSettingsViewModel>, IWinView<YieldSpatialSettingsViewModel>
    {
        /// <summary>
        /// Holds the model from the last BindViewModel call and takes precedence over DataContext.
        /// If it is null, ViewModel reads DataContext instead.
        /// </summary>
        private YieldSpatialSettingsViewModel? _boundViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="YieldSpatialSettingsView"/> class.
        /// </summary>
        public YieldSpatialSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the bound view model; otherwise <c>null</c>.
        /// </summary>
        public new YieldSpatialSettingsViewModel? ViewModel => this._boundViewModel ?? SafeCastDataContext();
        /// <summary>
        /// This satisfies the untyped IView contract by forwarding to the typed property, so both
        /// return the same instance.
        /// </summary>
        IViewModel? DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

        /// <summary>
        /// Binds the specified view model to the view.
        /// </summary>
        public void BindViewModel(YieldSpatialSettingsViewModel? viewModel)
        {
            // Unhook from the old view model.
            if (this.ViewModel != null)
            {
                // The unhook must run before the rebind below, because ViewModel still returns the
                // previous model at this point. Unsubscribing a handler that was never attached
                // does nothing.
                this.ViewModel.Disposed -= this.WhenViewModelDisposed;
                this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
            }

            // Setting DataContext is only allowed on the thread that owns the dispatcher. Any
            // other caller goes through Invoke.
            if (this.Dispatcher.CheckAccess())
            {
                // Bind to the view.
                this._boundViewModel = viewModel;
                base.DataContext = viewModel;

                // Hook into the events of the new view model.
                if (viewModel != null)
                {
                    viewModel.Disposed += this.WhenViewModelDisposed;
                    viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
                }
            }
            else
            {
                // Invoke waits for the UI thread, so the binding and subscriptions are in place
                // once this call returns.
                this.Dispatcher.Invoke(() =>
                {
                    // Bind to the view.
                    this._boundViewModel = viewModel;
                    base.DataContext = viewModel;

                    // Hook into the events of the new view model.
                    if (viewModel != null)
                    {
                        viewModel.Disposed += this.WhenViewModelDisposed;
                        viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
                    }
                });
            }
        }

        /// <summary>
        /// DataContext can only be read on the owning thread. An off-thread caller blocks until the
        /// dispatcher runs the lambda.
        /// </summary>
        private YieldSpatialSettingsViewModel? SafeCastDataContext()
        {
            if (this.Dispatcher.CheckAccess())
                return this.DataContext as YieldSpatialSettingsViewModel;
            return this.Dispatcher.Invoke(() => { return this.DataContext as YieldSpatialSettingsViewModel; });
        }

        void DorneBex.Mvvm.IView.BindViewModel(IViewModel? viewModel)
        {
            // A null argument clears the binding. A view model of another type throws
            // InvalidCastException at this cast.
            this.BindViewModel((YieldSpatialSettingsViewModel?)viewModel);
        }

        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not YieldSpatialSettingsViewModel viewModel)
                return;
            // Only Disposed is unsubscribed. The PropertyChanged subscription remains until the
            // view is rebound.
            viewModel.Disposed -= this.WhenViewModelDisposed;
        }

        private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not YieldSpatialSettingsViewModel viewModel)
                return;
        }
    }
}
