/*
 * Presents an ImportMapViewModel from the Maps view models in a WPF user control and exposes it
 * through the DorneBex IView and IWinView interfaces. BindViewModel swaps view models: it
 * unsubscribes from the current one, assigns the new one to a private field and to DataContext,
 * and subscribes to its Disposed and PropertyChanged events. The ViewModel property returns the
 * field, or the DataContext cast to ImportMapViewModel when the field is null. All DataContext
 * access is carried out on the control's dispatcher thread, marshalling synchronously from other
 * threads. The IWinView properties and events forward to the UserControl's own.
 */
namespace ELBELIA.Alta.Views {
	[DorneBex.Core.AutoViewAttribute(typeof(ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel))]
	public partial class ImportMapView:
		System.Windows.Controls.UserControl,
		DorneBex.Mvvm.IView<ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel>,
		DorneBex.Mvvm.IView,
		DorneBex.Wpf.IWinView<ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel>,
		DorneBex.Wpf.IWinView {
		/// <summary>
		/// Written only by BindViewModel and consulted before DataContext whenever ViewModel is
		/// read.
		/// </summary>
		private ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel? _boundViewModel;

		public ImportMapView() { this.InitializeComponent(); }
#pragma warning disable 108,114

		/// <summary>
		/// Gives null when nothing is bound and DataContext is null or holds a different type.
		/// </summary>
		public new ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel? ViewModel {
			get { return this._boundViewModel ?? this.SafeCastDataContext(); }
		}

		/// <summary>
		/// Old subscriptions are dropped before the new view model is stored, so the previous
		/// instance does not keep calling into this control. The view model is kept both in the
		/// field and in DataContext so bindings and ViewModel see the same object.
		/// </summary>
		public void BindViewModel(ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel? viewModel) {
			if (this.ViewModel != null) {
				this.ViewModel.Disposed -= this.WhenViewModelDisposed;
				this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
			}

			// Assignment happens on the dispatcher thread; from any other thread it is wrapped in
			// a blocking Invoke so that the caller resumes only after the swap.
			if (this.Dispatcher.CheckAccess()) {
				this._boundViewModel = viewModel;
				this.DataContext = viewModel;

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
		/// Casts DataContext with as, so a mismatched type gives null and no exception; the read is
		/// dispatched when the caller is not on the UI thread.
		/// </summary>
		private ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel? SafeCastDataContext() {
			if (this.Dispatcher.CheckAccess()) {
				return this.DataContext as ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel;
			} else {
				return this.Dispatcher.Invoke(() => {
					return this.DataContext as ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel;
				});
			}
		}

		/// <summary>
		/// Removes only this control's Disposed handler from a disposed ImportMapViewModel; any
		/// other sender returns early.
		/// </summary>
		private void WhenViewModelDisposed(object? sender, System.EventArgs e) {
			var viewModel = sender as ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel;
			if (viewModel == null) return;
			viewModel.Disposed -= this.WhenViewModelDisposed;
		}

		private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
			var viewModel = sender as ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel;
		}

		DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel {
			get { return this.ViewModel; }
		}

		/// <summary>
		/// Forwards the untyped call to the typed overload; a non-null view model of another class
		/// fails the cast with InvalidCastException.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel) {
			this.BindViewModel((ELBELIA.Alta.ViewModels.Maps.ImportMapViewModel?)viewModel);
		}

		/// <summary>
		/// This IWinView property and those after it read or set the control's own WPF property of
		/// the same name.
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
		/// The IWinView events subscribe and unsubscribe directly on the control's WPF events.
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
