/*
 * Hosts the ten-key view in a tool window that is kept from taking activation or focus. A message
 * hook eats mouse activation, the Loaded handler adds the no-activate extended style, and a
 * preview handler marks every incoming keyboard-focus change as handled. The saved position is
 * applied once the native window source exists. Size and location changes are merged, throttled to
 * at most one save per second on the dispatcher, and written back to settings while the window is
 * visible. BindViewModel swaps the view model on the UI thread and attaches the window to it, and
 * the remaining members forward interface calls and events to the inherited window members.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorneBex.Mvvm.ViewModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using CommunityToolkit.Mvvm.DependencyInjection;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using Windows.Win32;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using Microsoft.Extensions.Logging;
using Microsoft.Xaml.Behaviors;

namespace ELBELIA.Alta.Views;

/// <summary>
/// A window that will show a floating TenKeyView.
/// </summary>	
[AutoView(typeof(TenKeyViewModel))]
public partial class FloatingTenKeyWindow : MelbevoToolWindow, IFloatingTenKey, IView<TenKeyViewModel>, IWindowView, IWinView<TenKeyViewModel>
{
	/// <summary>
	/// Win32 index used with GetWindowLongPtr/SetWindowLongPtr to read and write the window's
	/// extended style bits.
	/// </summary>
	private const int			GWL_EXSTYLE = -20;
	/// <summary>
	/// Extended style bit that stops the window from becoming the foreground window when clicked.
	/// </summary>
	private const int			WS_EX_NOACTIVATE = 0x08000000;
	/// <summary>
	/// Set only by BindViewModel; while it is null, ViewModel falls back to casting DataContext.
	/// </summary>
	private TenKeyViewModel?	_boundViewModel;

	public FloatingTenKeyWindow()
	{
		InitializeComponent();
		Loaded += OnWindowLoaded;
		GotKeyboardFocus += OnReceivedKeyboardFocus;
		GotFocus += OnReceivedFocus;
		
		// Setting Handled in the preview stage cancels the focus change, so keyboard focus never
		// moves into this window's elements.
		Keyboard.AddPreviewGotKeyboardFocusHandler(this, OnPreviewGotKeyboardFocus);

		// To make sure we are always up to date on our current window position
		// we will save it back in settings whenever it changes. We don't need to
		// be instantaneous, only close. So we will throttle to save at most once
		// per second.
		Observable.Merge(
			Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(h => SizeChanged += h, h => SizeChanged -= h).Select(e => Unit.Default),
			Observable.FromEventPattern<EventHandler, EventArgs>(h => LocationChanged += h, h => LocationChanged -= h).Select(e => Unit.Default))
			.Throttle(TimeSpan.FromSeconds(1), ReactiveSchedulers.ThrottleScheduler)
			.ObserveOnDispatcher()
			.Subscribe(_ => SavePlacement());
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		
		// The hook lets FilterMessage see raw Win32 messages before WPF does; the HwndSource
		// exists by the time OnSourceInitialized runs.
		HwndSourceHook melbevoHook = FilterMessage;
		HwndSource? melbevoSource = PresentationSource.FromVisual(this) as HwndSource;
		melbevoSource!.AddHook(melbevoHook);


		// Applying the placement can move keyboard focus, so the focused element is captured first
		// and restored afterwards, trying Keyboard.Focus if Focus alone did not take.
		IInputElement? focused = Keyboard.FocusedElement;
		// Set position
		WindowPlacement.SetPlacement(this, Settings.Default.FloatingTenKeyPlacement);

		if (focused is not null && !Equals(Keyboard.FocusedElement, focused))
		{
			focused.Focus();

			if (!Equals(Keyboard.FocusedElement, focused))
			{
				Keyboard.Focus(focused);
			}
		}
	}

	/// <summary>
	/// Hiding instead of closing keeps the same instance usable for a later Show.
	/// </summary>
	private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
	{
		Hide();
	}

	private nint FilterMessage(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
	{
		// Windows messages we want to ignore.
		if (msg == 0x0021 // WM_MOUSEACTIVATE
		) // this prevents melbevo to get focus, forces return focus to main app window
		{
			handled = true;
			// MA_NOACTIVATEANDEAT tells Windows not to activate the window and to discard the
			// mouse message, so focus stays in the other window.
			return new IntPtr(3); // MA_NOACTIVATEANDEAT
		}

		// With handled left false, WPF processes every other message normally.
		return IntPtr.Zero;
	}

	/// <summary>
	/// Resizes by the drag delta, applying each dimension only when the result exceeds 100; e.g.
	/// Width 120 with HorizontalChange -30 gives 90, so Width stays 120.
	/// </summary>
	private void OnDragDelta(object sender, DragDeltaEventArgs e)
	{
		double yadjust = Height + e.VerticalChange;
		double xadjust = Width + e.HorizontalChange;
		if (xadjust > 100)
		{
			Width = xadjust;
		}

		if (yadjust > 100)
		{
			Height = yadjust;
		}
	}

	private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
		e.Handled = true;
	}

	private void OnReceivedFocus(object sender, RoutedEventArgs e)
	{
	}

	private void OnReceivedKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
	{
	}

	private void OnWindowLoaded(object sender, RoutedEventArgs e)
	{
		// Make this window non-active on show'
		WindowInteropHelper helper = new(this);
		long style = PInvoke.GetWindowLongPtr(helper.Handle, GWL_EXSTYLE);
		// OR-ing keeps the existing extended style bits and only adds the no-activate bit.
		style = style | WS_EX_NOACTIVATE;
		PInvoke.SetWindowLongPtr(helper.Handle, GWL_EXSTYLE, style);
	}

	/// <summary>
	/// Remembers the window position for future sessions.
	/// </summary>
	private void SavePlacement()
	{
		// Throttled saves can arrive after the window is hidden; those are skipped so a hidden
		// window's placement is not stored.
		if (Visibility != Visibility.Visible)
			return;

		Settings.Default.FloatingTenKeyPlacement = WindowPlacement.GetPlacement(this);
		Settings.Default.Save();
	}

	/// <summary>
	/// An explicitly bound model wins; otherwise DataContext is read, on the dispatcher thread if
	/// needed.
	/// </summary>
	public new TenKeyViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();
	IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

	public void BindViewModel(TenKeyViewModel viewModel)
	{
		// The old model is unhooked first so its events stop reaching this window and it is
		// detached through AttachToWindow(null).
		if (ViewModel != null)
		{
			ViewModel.Disposed -= WhenViewModelDisposed;
			ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
			OnViewModelUnbound(ViewModel);
		}

		// DataContext is a dependency property, so it must be set on the UI thread; otherwise the
		// same steps run there synchronously through Dispatcher.Invoke.
		if (Dispatcher.CheckAccess())
		{
			_boundViewModel = viewModel;
			DataContext = viewModel;

			// Passing null clears the binding and DataContext without subscribing to anything.
			if (viewModel is not null)
			{
				viewModel.Disposed += WhenViewModelDisposed;
				viewModel.PropertyChanged += WhenViewModelPropertyChanged;
				OnViewModelBound(viewModel);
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
					OnViewModelBound(viewModel);
				}
			});
		}
	}

	private TenKeyViewModel? SafeCastDataContext()
	{
		if (Dispatcher.CheckAccess())
			return DataContext as TenKeyViewModel;

		// Invoke blocks the calling thread until the UI thread has read DataContext.
		return Dispatcher.Invoke(() => DataContext as TenKeyViewModel);
	}

	void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
	{
		// Throws InvalidCastException for any view model that is not a TenKeyViewModel.
		BindViewModel((TenKeyViewModel)viewModel);
	}

	private void WhenViewModelDisposed(object? sender, EventArgs e)
	{
		if (sender is not TenKeyViewModel viewModel)
			return;

		// Only the Disposed subscription is removed here before the window is detached from the
		// model.
		viewModel.Disposed -= WhenViewModelDisposed;
		OnViewModelUnbound(viewModel);
	}

	private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (sender is not TenKeyViewModel viewModel)
			return;

	}

	private void OnViewModelBound(TenKeyViewModel viewModel)
	{
		viewModel?.AttachToWindow(this);
	}

	private void OnViewModelUnbound(TenKeyViewModel viewModel)
	{
		viewModel?.AttachToWindow(null!);
	}

	/// <summary>
	/// The IFloatingTenKey, IWindowView and IWinView members below map one-to-one onto the matching
	/// inherited Window members and events.
	/// </summary>
	bool IFloatingTenKey.IsVisible => IsVisible;

	WindowState IFloatingTenKey.WindowState
	{
	    get => WindowState;
	    set => WindowState = value;
	}

	event DependencyPropertyChangedEventHandler IFloatingTenKey.IsVisibleChanged
	{
	    add => IsVisibleChanged += value;
	    remove => IsVisibleChanged -= value;
	}

	void IFloatingTenKey.BringIntoView() => BringIntoView();
	void IFloatingTenKey.Hide() => Hide();
	void IFloatingTenKey.Show() => Show();
	event EventHandler? IWindowView.Activated
	{
	    add => Activated += value;
	    remove => Activated -= value;
	}

	void IWindowView.Close() => Close();
	event EventHandler? IWindowView.Closed
	{
	    add => Closed += value;
	    remove => Closed -= value;
	}

	event CancelEventHandler? IWindowView.Closing
	{
	    add => Closing += value;
	    remove => Closing -= value;
	}

	event EventHandler? IWindowView.Deactivated
	{
	    add => Deactivated += value;
	    remove => Deactivated -= value;
	}

	void IWindowView.Show() => Show();
	bool? IWindowView.ShowDialog() => ShowDialog();
	double IWinView.ActualHeight => ActualHeight;
	double IWinView.ActualWidth => ActualWidth;

	double IWinView.Height
	{
	    get => Height;
	    set => Height = value;
	}

	HorizontalAlignment IWinView.HorizontalAlignment
	{
	    get => HorizontalAlignment;
	    set => HorizontalAlignment = value;
	}

	bool IWinView.IsFocused => IsFocused;
	bool IWinView.IsVisible => IsVisible;

	Thickness IWinView.Margin
	{
	    get => Margin;
	    set => Margin = value;
	}

	double IWinView.MaxHeight
	{
	    get => MaxHeight;
	    set => MaxHeight = value;
	}

	double IWinView.MaxWidth
	{
	    get => MaxWidth;
	    set => MaxWidth = value;
	}

	double IWinView.MinHeight
	{
	    get => MinHeight;
	    set => MinHeight = value;
	}

	double IWinView.MinWidth
	{
	    get => MinWidth;
	    set => MinWidth = value;
	}

	object? IWinView.Tag
	{
	    get => Tag;
	    set => Tag = value;
	}

	VerticalAlignment IWinView.VerticalAlignment
	{
	    get => VerticalAlignment;
	    set => VerticalAlignment = value;
	}

	Visibility IWinView.Visibility
	{
	    get => Visibility;
	    set => Visibility = value;
	}

	double IWinView.Width
	{
	    get => Width;
	    set => Width = value;
	}

	bool IWinView.IsLoaded => IsLoaded;

	event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
	{
	    add => DataContextChanged += value;
	    remove => DataContextChanged -= value;
	}

	event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
	{
	    add => IsVisibleChanged += value;
	    remove => IsVisibleChanged -= value;
	}

	event MouseButtonEventHandler IWinView.MouseDown
	{
	    add => MouseDown += value;
	    remove => MouseDown -= value;
	}

	event MouseButtonEventHandler IWinView.MouseUp
	{
	    add => MouseUp += value;
	    remove => MouseUp -= value;
	}

	event RoutedEventHandler IWinView.Loaded
	{
	    add => Loaded += value;
	    remove => Loaded -= value;
	}
}
