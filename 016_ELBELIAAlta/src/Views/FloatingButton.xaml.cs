/*
 * Hosts a small window whose screen placement is restored from user settings once the native
 * window exists and saved back after moves or resizes settle. Messenger notifications can hide it.
 * Explicit IWindowView and IView members forward to the inherited window members, so code holding
 * only those interfaces drives the real window.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Properties;
using ReactiveUI;

namespace ELBELIA.Alta.Views {
	public partial class FloatingButton : IWindowView, IView {
		public FloatingButton() {
			InitializeComponent();
			// Every NotificationMessage on the default messenger reaches HandleNotification, but
			// only two strings have any effect.
			Messenger.Default.Register<NotificationMessage>(this, HandleNotification);
			
			// Under a unit-test runner no subscription is made, so tests never write placement to
			// user settings.
			if (!Splat.ModeDetector.InUnitTestRunner())
				Observable.Merge(
						Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
								h => SizeChanged += h,
								h => SizeChanged -= h)
							.Select(e => Unit.Default),
						Observable.FromEventPattern<EventHandler, EventArgs>(
								h => LocationChanged += h,
								h => LocationChanged -= h)
							.Select(e => Unit.Default))
					.Throttle(TimeSpan.FromSeconds(2), RxApp.MainThreadScheduler)
					.Subscribe(_ => {
						// Runs only after size and location events pause for two seconds: dragging
						// steadily for five seconds gives one save, two seconds after the last
						// move. The main thread scheduler keeps the window read on its own thread.
						SavePlacement();
					});
		}

		void SavePlacement() {
			Settings.Default.FloatingCyclePlacement = WindowPlacement.GetPlacement(this);
			Settings.Default.Save();
		}

		protected override void OnSourceInitialized(EventArgs e) {
			base.OnSourceInitialized(e);
			// OnSourceInitialized runs once the native window handle exists but before the window
			// is first shown, so the stored placement applies before it appears.
			WindowPlacement.SetPlacement(this, Settings.Default.FloatingCyclePlacement);
		}

		void HandleNotification(NotificationMessage obj) {
			// Both strings only hide the window, so it keeps its registration and can be shown
			// again; other notifications are ignored.
			switch (obj.Notification) {
				case "HideFloatingButton":
					Hide();
					break;
				case "CloseFloatingButton":
					Hide();
					break;
			}
		}

		private void FloatingWindowButtonSizeChanged(object sender,
		                                             SizeChangedEventArgs e) {
			InvalidateVisual();
			InvalidateArrange();
		}

		private void OnCloseClick(object sender,
		                          RoutedEventArgs e) {
			Close();
		}

		#region Implementation of IWindowView

		/// <summary>
		/// Each explicit IWindowView member forwards to the Window member of the same name and adds
		/// no behaviour.
		/// </summary>
		void IWindowView.Close() {
			Close();
		}

		void IWindowView.Show() {
			Show();
		}

		bool? IWindowView.ShowDialog() {
			return ShowDialog();
		}

		event EventHandler IWindowView.Closed {
			add { Closed += value; }
			remove { Closed -= value; }
		}

		event EventHandler IWindowView.Activated {
			add { Activated += value; }
			remove { Activated -= value; }
		}

		event CancelEventHandler IWindowView.Closing {
			add { Closing += value; }
			remove { Closing -= value; }
		}

		event EventHandler IWindowView.Deactivated {
			add { Deactivated += value; }
			remove { Deactivated -= value; }
		}

		#endregion
		#region Implementation of IView

		/// <summary>
		/// These forward to inherited members; read-only ones such as ActualWidth reflect the last
		/// layout pass.
		/// </summary>
		object IView.DataContext {
			get { return DataContext; }
			set { DataContext = value; }
		}

		event DependencyPropertyChangedEventHandler IView.DataContextChanged {
			add { DataContextChanged += value; }
			remove { DataContextChanged -= value; }
		}

		object IView.Tag {
			get { return Tag; }
			set { Tag = value; }
		}

		double IView.ActualWidth {
			get { return ActualWidth; }
		}

		double IView.ActualHeight {
			get { return ActualHeight; }
		}

		double IView.MinWidth {
			get { return MinWidth; }
			set { MinWidth = value; }
		}

		double IView.MaxWidth {
			get { return MaxWidth; }
			set { MaxWidth = value; }
		}

		double IView.MinHeight {
			get { return MinHeight; }
			set { MinHeight = value; }
		}

		double IView.MaxHeight {
			get { return MaxHeight; }
			set { MaxHeight = value; }
		}

		bool IView.IsFocused {
			get { return IsFocused; }
		}

		bool IView.IsVisible {
			get { return IsVisible; }
		}

		Visibility IView.Visibility {
			get { return Visibility; }
			set { Visibility = value; }
		}

		HorizontalAlignment IView.HorizontalAlignment {
			get { return HorizontalAlignment; }
			set { HorizontalAlignment = value; }
		}

		VerticalAlignment IView.VerticalAlignment {
			get { return VerticalAlignment; }
			set { VerticalAlignment = value; }
		}

		Thickness IView.Margin {
			get { return Margin; }
			set { Margin = value; }
		}

		event System.Windows.Input.MouseButtonEventHandler IView.MouseDown {
			add { MouseDown += value; }
			remove { MouseDown -= value; }
		}

		event System.Windows.Input.MouseButtonEventHandler IView.MouseUp {
			add { MouseUp += value; }
			remove { MouseUp -= value; }
		}

		event DependencyPropertyChangedEventHandler IView.IsVisibleChanged {
			add { IsVisibleChanged += value; }
			remove { IsVisibleChanged -= value; }
		}

		#endregion
	}
}
