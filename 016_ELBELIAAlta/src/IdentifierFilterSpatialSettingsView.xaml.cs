/*
 * Hosts an IdentifierFilterSettingsViewModel from the Spatial view models in a WPF user control
 * and presents it through the DorneBex IView and IWinView interfaces. A view model is attached
 * with BindViewModel, which takes the handlers off the current view model, records the new one in
 * a private field and in DataContext, and subscribes to its Disposed and PropertyChanged events.
 * The ViewModel property reads that field first and falls back to casting DataContext. Reads and
 * writes of DataContext run on the control's dispatcher thread, marshalled synchronously when the
 * caller is on another thread. The IWinView members forward unchanged to the UserControl's WPF
 * members.
 */
using System; namespace ELBELIA.Alta.Views {
	[DorneBex.Core.AutoViewAttribute(typeof(ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel))]
	public partial class IdentifierFilterSpatialSettingsView:
		System.Windows.Controls.UserControl,
		DorneBex.Mvvm.IView<ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel>,
		DorneBex.Mvvm.IView,
		DorneBex.Wpf.IWinView<ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel>,
		DorneBex.Wpf.IWinView {
		/// <summary>
		/// Holds the last view model passed to BindViewModel. It stays null until the first bind,
		/// and while it is null ViewModel falls back to DataContext.
		/// </summary>
		private ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel? _boundViewModel;

		public IdentifierFilterSpatialSettingsView() { this.InitializeComponent(); }
#pragma warning disable 108,114

		/// <summary>
		/// The ?? makes the field win; DataContext is consulted only when nothing has been bound,
		/// and a DataContext of another type gives null.
		/// </summary>
		public new ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel? ViewModel {
			get { return this._boundViewModel ?? this.SafeCastDataContext(); }
		}

		/// <summary>
		/// The current view model is found through ViewModel, so one placed only in DataContext is
		/// also detached. After that, field and DataContext are set together and stay in step when
		/// bound through this method.
		/// </summary>
		public void BindViewModel(ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel? viewModel) {
			if (this.ViewModel != null) {
				this.ViewModel.Disposed -= this.WhenViewModelDisposed;
				this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
			}

			// Both branches do the same work. Invoke is synchronous, so on return from a
			// background thread the new view model is already in place and subscribed.
			if (this.Dispatcher.CheckAccess()) {
				this._boundViewModel = viewModel;
				this.DataContext = viewModel;

				// A null argument leaves the control with no view model and no subscriptions.
				if (viewModel != null) {
					viewModel.Disposed += this.WhenViewModelDisposed;
					viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
				}
			} else {
				this.Dispatcher.Invoke(() => {
					this._boundViewModel = viewModel;
					this.DataContext = viewModel;

					if (viewModel != null) {
						viewModel.Disposed += this.WhenViewModelDisposed;
						viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
					}
				});
			}
		}

		/// <summary>
		/// Reading DataContext off the dispatcher thread would fail the WPF thread check, so other
		/// threads go through Invoke and wait for the result.
		/// </summary>
		private ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel? SafeCastDataContext() {
			if (this.Dispatcher.CheckAccess()) {
				return this.DataContext as ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel;
			} else {
				return this.Dispatcher.Invoke(() => {
					return this.DataContext as ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel;
				});
			}
		}

		/// <summary>
		/// Removes this control's Disposed subscription from the sender, which is cast back to the
		/// expected view model type; any other sender is ignored.
		/// </summary>
		private void WhenViewModelDisposed(object? sender, EventArgs e) {
			var viewModel = sender as ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel;
			if (viewModel == null) return;
			viewModel.Disposed -= this.WhenViewModelDisposed;
		}

		private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
			var viewModel = sender as ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel;
		}

		DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel {
			get { return this.ViewModel; }
		}

		/// <summary>
		/// Serves callers that only know IViewModel: null is forwarded, and any instance that is
		/// not an IdentifierFilterSettingsViewModel makes the cast throw.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel) {
			this.BindViewModel((ELBELIA.Alta.ViewModels.Spatial.IdentifierFilterSettingsViewModel?)viewModel);
		}

		/// <summary>
		/// From here on, each IWinView property is a direct pass-through to the same-named member
		/// of the control.
		/// </summary>
		double DorneBex.Wpf.IWinView.ActualHeight {
			get { return this.ActualHeight; }
		}

		double DorneBex.Wpf.IWinView.ActualWidth {
			get { return this.ActualWidth; }
		}

		double DorneBex.Wpf.IWinView.Height {
			get { return this.Height; }
			set { this.Height = value; }
		}

		System.Windows.HorizontalAlignment DorneBex.Wpf.IWinView.HorizontalAlignment {
			get { return this.HorizontalAlignment; }
			set { this.HorizontalAlignment = value; }
		}

		bool DorneBex.Wpf.IWinView.IsFocused {
			get { return this.IsFocused; }
		}

		bool DorneBex.Wpf.IWinView.IsVisible {
			get { return this.IsVisible; }
		}

		System.Windows.Thickness DorneBex.Wpf.IWinView.Margin {
			get { return this.Margin; }
			set { this.Margin = value; }
		}

		double DorneBex.Wpf.IWinView.MaxHeight {
			get { return this.MaxHeight; }
			set { this.MaxHeight = value; }
		}

		double DorneBex.Wpf.IWinView.MaxWidth {
			get { return this.MaxWidth; }
			set { this.MaxWidth = value; }
		}

		double DorneBex.Wpf.IWinView.MinHeight {
			get { return this.MinHeight; }
			set { this.MinHeight = value; }
		}

		double DorneBex.Wpf.IWinView.MinWidth {
			get { return this.MinWidth; }
			set { this.MinWidth = value; }
		}

		object? DorneBex.Wpf.IWinView.Tag {
			get { return this.Tag; }
			set { this.Tag = value; }
		}

		System.Windows.VerticalAlignment DorneBex.Wpf.IWinView.VerticalAlignment {
			get { return this.VerticalAlignment; }
			set { this.VerticalAlignment = value; }
		}

		System.Windows.Visibility DorneBex.Wpf.IWinView.Visibility {
			get { return this.Visibility; }
			set { this.Visibility = value; }
		}

		double DorneBex.Wpf.IWinView.Width {
			get { return this.Width; }
			set { this.Width = value; }
		}

		bool DorneBex.Wpf.IWinView.IsLoaded {
			get { return this.IsLoaded; }
		}

		/// <summary>
		/// Each IWinView event attaches handlers to, and removes them from, the control's own WPF
		/// event.
		/// </summary>
		event System.Windows.DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.DataContextChanged {
			add { this.DataContextChanged += value; }
			remove { this.DataContextChanged -= value; }
		}

		event System.Windows.DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.IsVisibleChanged {
			add { this.IsVisibleChanged += value; }
			remove { this.IsVisibleChanged -= value; }
		}

		event System.Windows.Input.MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseDown {
			add { this.MouseDown += value; }
			remove { this.MouseDown -= value; }
		}

		event System.Windows.Input.MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseUp {
			add { this.MouseUp += value; }
			remove { this.MouseUp -= value; }
		}

		event System.Windows.RoutedEventHandler DorneBex.Wpf.IWinView.Loaded {
			add { this.Loaded += value; }
			remove { this.Loaded -= value; }
		}
	}
}
