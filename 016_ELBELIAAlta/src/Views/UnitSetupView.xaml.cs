using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using ELBELIA.Alta.ViewModels.Setup;

#nullable enable

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// A user control for the <see cref="UnitSetupViewModel"/>.
    /// </summary>
    [AutoView(typeof(UnitSetupViewModel))]
    public partial class UnitSetupView : IView<UnitSetupViewModel>, IWinView<UnitSetupViewModel>
    {
        /// <summary>
        /// Set only by BindViewModel. When it is null, ViewModel falls back to whatever DataContext
        /// holds.
        /// </summary>
        private UnitSetupViewModel? _boundViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitSetupView"/> class.
        /// </summary>
        public UnitSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the bound view model; otherwise <c>null</c>.
        /// </summary>
        public new UnitSetupViewModel? ViewModel => this._boundViewModel ?? SafeCastDataContext();
        /// <summary>
        /// The untyped interface member returns the same instance as the typed property, so both
        /// views of the binding always agree.
        /// </summary>
        IViewModel? DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

        /// <summary>
        /// Binds the specified view model to the view.
        /// </summary>
        public void BindViewModel(UnitSetupViewModel? viewModel)
        {
            // Unhook from the old view model.
            if (this.ViewModel != null)
            {
                // This reads the model that is still bound before the new one replaces it, so the
                // handlers come off the previous model. Removing a handler that was never added
                // has no effect.
                this.ViewModel.Disposed -= this.WhenViewModelDisposed;
                this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
            }

            // DataContext is a dependency property and may only be set on the dispatcher's thread,
            // so calls from other threads are marshalled.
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
                // Invoke is synchronous, so when BindViewModel returns, the new model is bound and
                // hooked whatever the calling thread.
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
        /// Reading DataContext also requires the dispatcher thread. From another thread this blocks
        /// until the UI thread answers.
        /// </summary>
        private UnitSetupViewModel? SafeCastDataContext()
        {
            if (this.Dispatcher.CheckAccess())
                return this.DataContext as UnitSetupViewModel;
            return this.Dispatcher.Invoke(() => { return this.DataContext as UnitSetupViewModel; });
        }

        void DorneBex.Mvvm.IView.BindViewModel(IViewModel? viewModel)
        {
            // A null argument passes through and unbinds the view. A model of any other type
            // throws InvalidCastException.
            this.BindViewModel((UnitSetupViewModel?)viewModel);
        }

        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not UnitSetupViewModel viewModel)
                return;
            // Only the Disposed handler is detached here. PropertyChanged stays subscribed until
            // the next BindViewModel call.
            viewModel.Disposed -= this.WhenViewModelDisposed;
        }

        private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not UnitSetupViewModel viewModel)
                return;
        }
    }
}
