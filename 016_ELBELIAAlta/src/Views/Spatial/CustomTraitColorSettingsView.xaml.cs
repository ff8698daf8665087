using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using ELBELIA.Alta.Services;
using ELBELIA.Alta.ViewModels.Spatial;

#nullable enable

namespace ELBELIA.Alta.Views.Spatial
{
    /// <summary>
    /// A user control for the <see cref="CustomTraitColorsSettingsViewModel"/>.
    /// </summary>
    [AutoView(typeof(CustomTraitColorsSettingsViewModel))]
    public partial class CustomTraitColorSettingsView : IView<CustomTraitColorsSettingsViewModel>, IWinView<CustomTraitColorsSettingsViewModel>
    {
        /// <summary>
        /// Explicitly bound model, which wins over DataContext. While it is null, ViewModel returns
        /// DataContext cast to this type, or null if DataContext holds another type.
        /// </summary>
        private CustomTraitColorsSettingsViewModel? _boundViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTraitColorSettingsView"/> class.
        /// </summary>
        public CustomTraitColorSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the bound view model; otherwise <c>null</c>.
        /// </summary>
        public new CustomTraitColorsSettingsViewModel? ViewModel => this._boundViewModel ?? SafeCastDataContext();
        /// <summary>
        /// This is the non-generic IView member. It forwards to the typed property, so both always
        /// report the same model.
        /// </summary>
        IViewModel? DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

        /// <summary>
        /// Binds the specified view model to the view.
        /// </summary>
        public void BindViewModel(CustomTraitColorsSettingsViewModel? viewModel)
        {
            // Unhook from the old view model.
            if (this.ViewModel != null)
            {
                // This has to run before the rebind, while ViewModel still yields the old model,
                // so no handlers are left on it. Removing an absent handler is harmless.
                this.ViewModel.Disposed -= this.WhenViewModelDisposed;
                this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
            }

            // The dependency property DataContext may only be written on the dispatcher thread, so
            // binding from any thread is supported by marshalling here.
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
                // Invoke is synchronous, so callers see the model bound and subscribed as soon as
                // BindViewModel returns.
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
        /// Reading DataContext also requires the owning thread. An off-thread caller waits on the
        /// dispatcher.
        /// </summary>
        private CustomTraitColorsSettingsViewModel? SafeCastDataContext()
        {
            if (this.Dispatcher.CheckAccess())
                return this.DataContext as CustomTraitColorsSettingsViewModel;
            return this.Dispatcher.Invoke(() => { return this.DataContext as CustomTraitColorsSettingsViewModel; });
        }

        void DorneBex.Mvvm.IView.BindViewModel(IViewModel? viewModel)
        {
            // Null unbinds the view. Any other view model type fails the cast with
            // InvalidCastException.
            this.BindViewModel((CustomTraitColorsSettingsViewModel?)viewModel);
        }

        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not CustomTraitColorsSettingsViewModel viewModel)
                return;
            // Only the Disposed subscription is released here. PropertyChanged is removed on the
            // next BindViewModel.
            viewModel.Disposed -= this.WhenViewModelDisposed;
        }

        private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not CustomTraitColorsSettingsViewModel viewModel)
                return;
        }
    }
}
