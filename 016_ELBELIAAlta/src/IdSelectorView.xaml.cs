/*
 * Hosts an IdSelectorViewModel in a WPF user control and exposes the control through the DorneBex
 * view interfaces. BindViewModel is the single entry point for attaching a view model: it detaches
 * handlers from the current one, stores the new one in a field and in DataContext, then subscribes
 * to its Disposed and PropertyChanged events. The ViewModel getter prefers the stored field and
 * falls back to DataContext, so a view model assigned only through DataContext is still found.
 * Each step that touches DataContext is moved onto the control's dispatcher thread when called
 * from another thread. The IWinView members forward to the control's own WPF properties and
 * events.
 */
using System; namespace ELBELIA.Alta.Views {
	[DorneBex.Core.AutoViewAttribute(typeof(ELBELIA.Alta.ViewModels.IdSelectorViewModel))]
	public partial class IdSelectorView:
		System.Windows.Controls.UserControl,
		DorneBex.Mvvm.IView<ELBELIA.Alta.ViewModels.IdSelectorViewModel>,
		DorneBex.Mvvm.IView,
		DorneBex.Wpf.IWinView<ELBELIA.Alta.ViewModels.IdSelectorViewModel>,
		DorneBex.Wpf.IWinView {
		/// <summary>
		/// Set only by BindViewModel; while it is null, ViewModel reads DataContext instead.
		/// </summary>
		private ELBELIA.Alta.ViewModels.IdSelectorViewModel? _boundViewModel;

		public IdSelectorView() { this.InitializeComponent(); }
#pragma warning disable 108,114

		/// <summary>
		/// Returns null when neither the field nor DataContext holds an IdSelectorViewModel, for
		/// example when DataContext holds some other object.
		/// </summary>
		public new ELBELIA.Alta.ViewModels.IdSelectorViewModel? ViewModel {
			get { return this._boundViewModel ?? this.SafeCastDataContext(); }
		}

		/// <summary>
		/// Detaching comes first, so rebinding does not leave this control's handlers on the old
		/// instance. Passing null clears the field and DataContext and subscribes nothing.
		/// </summary>
		public void BindViewModel(ELBELIA.Alta.ViewModels.IdSelectorViewModel? viewModel) {
			if (this.ViewModel != null) {
				this.ViewModel.Disposed -= this.WhenViewModelDisposed;
				this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
			}

			// DataContext is a dependency property, so it is written on the dispatcher thread:
			// directly when already there, otherwise through a synchronous Invoke that blocks the
			// caller until the assignment and subscriptions finish.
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
		/// Reads DataContext on the dispatcher thread, marshalling with a synchronous Invoke when
		/// needed, and yields null for any non-matching type.
		/// </summary>
		private ELBELIA.Alta.ViewModels.IdSelectorViewModel? SafeCastDataContext() {
			if (this.Dispatcher.CheckAccess()) {
				return this.DataContext as ELBELIA.Alta.ViewModels.IdSelectorViewModel;
			} else {
				return this.Dispatcher.Invoke(() => {
					return this.DataContext as ELBELIA.Alta.ViewModels.IdSelectorViewModel;
				});
			}
		}

		/// <summary>
		/// Removes only this handler's Disposed subscription; senders of any other type are
		/// ignored.
		/// </summary>
		private void WhenViewModelDisposed(object? sender, EventArgs e) {
			var viewModel = sender as ELBELIA.Alta.ViewModels.IdSelectorViewModel;
			if (viewModel == null) return;
			viewModel.Disposed -= this.WhenViewModelDisposed;
		}

		private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
			var viewModel = sender as ELBELIA.Alta.ViewModels.IdSelectorViewModel;
		}

		DorneBex.Mvvm.ViewModel.IViewModel? DorneBex.Mvvm.IView.ViewModel {
			get { return this.ViewModel; }
		}

		/// <summary>
		/// Non-generic entry point: null passes through, and a view model of another type makes the
		/// cast throw InvalidCastException.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel) {
			this.BindViewModel((ELBELIA.Alta.ViewModels.IdSelectorViewModel?)viewModel);
		}

		/// <summary>
		/// This and the following IWinView members read or write the control's own WPF layout and
		/// state properties.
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
		/// Handlers added through IWinView go straight onto the control's WPF events, so they must
		/// be removed through the same interface or directly on the control.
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
