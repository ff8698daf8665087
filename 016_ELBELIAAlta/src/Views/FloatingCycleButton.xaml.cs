/*
 * A floating window that hides itself when asked by notification message or by its close command,
 * and keeps its on-screen placement in application settings. Placement is restored when the
 * window's source is initialized, and saved again after the window is resized or moved. A view
 * model can be bound explicitly, and is then kept in a field and set as DataContext, or it is read
 * from DataContext. Work that touches the window is routed through its dispatcher when called from
 * another thread.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Properties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Wpf;
using MaterialDesignThemes.Wpf;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive;

namespace ELBELIA.Alta.Views {
	[AutoView(typeof(FloatingCycleButtonViewModel))]
	public partial class FloatingCycleButton : MaterialWindow, IView<FloatingCycleButtonViewModel>, IView, IWindowView, IWinView, IWinView<FloatingCycleButtonViewModel> {
		public FloatingCycleButton() {
			InitializeComponent();

			/* Close it */
			WeakReferenceMessenger.Default.RegisterSafe<NotificationMessage>(this, HandleNotification);

			//Save the window bounds
			var sizeChanged = Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(h => SizeChanged += h, h => SizeChanged -= h)
						.Select<EventPattern<SizeChangedEventArgs>, Unit>(e => Unit.Default);

			var locationChanged = Observable.FromEventPattern<EventHandler, EventArgs>(h => LocationChanged += h, h => LocationChanged -= h)
						.Select(e => Unit.Default);

			// Throttle turns a burst of size and move events into one save, made after two quiet
			// seconds. Dragging the window for five seconds saves once, two seconds after it
			// stops. ObserveOnDispatcher runs SavePlacement on the UI thread, where the window's
			// properties can be read.
			var windowUpdated = sizeChanged
						.Merge(locationChanged)
						.Throttle(TimeSpan.FromSeconds(2), ReactiveSchedulers.ThrottleScheduler)
						.ObserveOnDispatcher();

			windowUpdated.Subscribe(_ => SavePlacement());
		}
		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);
			// OnSourceInitialized runs before the window is first shown, so the saved placement
			// applies without a visible jump.
			WindowPlacement.SetPlacement(this, Settings.Default.FloatingCyclePlacement);
		}
		private void CloseWindowExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			// Hiding instead of closing keeps this instance alive, so it can be shown again.
			Hide();
		}
		private void FloatingWindowButtonSizeChanged(object sender, SizeChangedEventArgs e) {
			InvalidateVisual();
			InvalidateArrange();
		}
		private void HandleNotification(object recipient, NotificationMessage message) {
			string notification = message.Notification;

			switch (notification) {

				// Both names lead to the same hide; any other notification is ignored.
				case "HideFloatingButton":
				case "CloseFloatingButton":
					SafeHide();
					return;
			}
		}
		private void SafeHide() {
			// Messages may arrive on any thread; Dispatcher.Invoke waits until the hide has run on
			// the UI thread.
			if (Dispatcher.CheckAccess()) {
				Hide();
			} else {
				Dispatcher.Invoke(Hide);
			}
		}

		/// <summary>
		/// Save the window position
		/// </summary>
		private void SavePlacement() {
			// Nothing is saved while the window is hidden, so the last visible placement is kept.
			if (Visibility != Visibility.Visible) { return; }
			Settings.Default.FloatingCyclePlacement = WindowPlacement.GetPlacement(this);
			Settings.Default.Save();
		}
		///<inheritdoc cref="IView{TViewModel}.ViewModel"/>
		public FloatingCycleButtonViewModel? ViewModel {
			// When nothing has been bound explicitly, a view model set as DataContext is still
			// found.
			get => _boundViewModel ?? SafeCastDataContext();
		}

		///<inheritdoc cref="DorneBex.Mvvm.IView.ViewModel"/>
		DorneBex.Mvvm.ViewModel.IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

		///<inheritdoc cref="IView{TViewModel}.BindViewModel(TViewModel)"/>
		public void BindViewModel(FloatingCycleButtonViewModel? viewModel) {
			// Detaching the current view model first means a replaced one no longer calls into
			// this window.
			if (ViewModel != null) {
				ViewModel.Disposed -= WhenViewModelDisposed;
				ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
			}
			if (Dispatcher.CheckAccess()) {
				_boundViewModel = viewModel;
				DataContext = viewModel;
				if (viewModel != null) {
					viewModel.Disposed += WhenViewModelDisposed;
					viewModel.PropertyChanged += WhenViewModelPropertyChanged;
				}
				return;
			}
			// Off the UI thread, the same binding runs synchronously on the dispatcher, because
			// DataContext belongs to the window's thread.
			Dispatcher.Invoke(() => {
				_boundViewModel = viewModel;
				DataContext = viewModel;
				if (viewModel != null) {
					viewModel.Disposed += WhenViewModelDisposed;
					viewModel.PropertyChanged += WhenViewModelPropertyChanged;
				}
				return;
			});
		}
		private FloatingCycleButtonViewModel? SafeCastDataContext() {
			if (Dispatcher.CheckAccess()) {
				return DataContext as FloatingCycleButtonViewModel;
			} else {
				return Dispatcher.Invoke(() => DataContext as FloatingCycleButtonViewModel);
			}
		}
		///<inheritdoc cref="DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel?)"/>
		void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel? viewModel) => BindViewModel((FloatingCycleButtonViewModel?)viewModel);

		private void WhenViewModelDisposed(object? sender, EventArgs e) {
			if (sender is not FloatingCycleButtonViewModel viewModel) { return; }
			viewModel.Disposed -= WhenViewModelDisposed;
		}
		private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (sender is not FloatingCycleButtonViewModel viewModel) { return; }
		}

		private FloatingCycleButtonViewModel? _boundViewModel;
	}
}
