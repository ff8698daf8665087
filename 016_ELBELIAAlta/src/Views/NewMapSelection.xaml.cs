/*
 * Code-behind for a WPF user control that the AutoView attribute ties to NewMapSelectionViewModel.
 * Binding flows through BindViewModel. That method first drops the Disposed and PropertyChanged
 * handlers of the currently exposed view model, then sets the field and DataContext on the UI
 * thread and subscribes to the new instance. ViewModel returns the field when set and otherwise
 * the DataContext cast to the view-model type. The IWinView block maps each interface member
 * straight onto the inherited FrameworkElement member of the same name.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ELBELIA.Alta.ViewModels.Maps;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

using DorneBex.Mvvm;
using DorneBex.Core;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Also : DorneBex.Core.AutoViewAttribute
/// Used for ViewModel-First UI Resolution (Has to implement get; set; for IWinView.Visibility)
/// </summary>
[AutoView(typeof(NewMapSelectionViewModel))]
public partial class NewMapSelection : UserControl, IView<NewMapSelectionViewModel>, IWinView<NewMapSelectionViewModel> {
	/// <summary>
	/// Written only inside BindViewModel on the dispatcher thread. A null value makes ViewModel
	/// fall back to a cast of DataContext.
	/// </summary>
	private NewMapSelectionViewModel _boundViewModel;

	/// <summary>
	/// Initializes a new instance of <see cref="NewMapSelection"/>.
	/// </summary>
	public NewMapSelection() => InitializeComponent();

	/// <summary>
	/// Gets the bound view model instance.
	/// </summary>
	public NewMapSelectionViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

	/// <inheritdoc />
	IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

	/// <summary>
	/// Binds the specified view model to this view.
	/// </summary>
	public void BindViewModel(NewMapSelectionViewModel viewModel) {
		// Detaching before attaching keeps handler counts at one. For example, binding instance A,
		// then A again, gives remove-then-add on the second call, not a second add.
		if (ViewModel is not null) {
			ViewModel.Disposed -= WhenViewModelDisposed;
			ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
		}

		// Off-thread callers cannot set DataContext directly, so they take the Dispatcher.Invoke
		// path below.
		if (Dispatcher.CheckAccess()) {
			_boundViewModel = viewModel;
			DataContext = viewModel;

			// With a null argument, the field and DataContext are cleared and no events are
			// hooked.
			if (viewModel is not null) {
				viewModel.Disposed += WhenViewModelDisposed;
				viewModel.PropertyChanged += WhenViewModelPropertyChanged;
			}

			return;
		}

		// The lambda mirrors the inline branch. Invoke is synchronous, so the method does not
		// return before the binding is complete.
		Dispatcher.Invoke(() => {
			_boundViewModel = viewModel;
			DataContext = viewModel;

			if (viewModel is not null) {
				viewModel.Disposed += WhenViewModelDisposed;
				viewModel.PropertyChanged += WhenViewModelPropertyChanged;
			}
		});
	}

	/// <summary>
	/// Safely reads <see cref="DataContext"/> from the UI thread when needed.
	/// </summary>
	private NewMapSelectionViewModel SafeCastDataContext() {
		// Returns null rather than throwing when DataContext is empty or of another type.
		if (Dispatcher.CheckAccess()) return DataContext as NewMapSelectionViewModel;

		// Marshaled because reading a dependency property from a non-owning thread throws.
		return Dispatcher.Invoke(() => DataContext as NewMapSelectionViewModel);
	}

	/// <inheritdoc />
	void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((NewMapSelectionViewModel)viewModel);

	/// <summary>
	/// Handles view model disposal.
	/// </summary>
	private void WhenViewModelDisposed(object sender, EventArgs e) {
		// Removes only this handler from the disposed instance, and the PropertyChanged handler is
		// untouched. The field and DataContext keep their values until the next bind.
		if (sender is not NewMapSelectionViewModel viewModel) return;

		viewModel.Disposed -= WhenViewModelDisposed;
	}

	/// <summary>
	/// Handles view model property change notifications.
	/// </summary>
	private void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		// Notifications from other sender types return at once. For this type, the check is the
		// only step.
		if (sender is not NewMapSelectionViewModel viewModel) return;
	}

	#region IWinView
	/// <inheritdoc />
	double IWinView.ActualHeight => base.ActualHeight;
	/// <inheritdoc />
	double IWinView.ActualWidth => base.ActualWidth;
	/// <inheritdoc />
	double IWinView.Height { get => base.Height; set => base.Height = value; }
	/// <inheritdoc />
	HorizontalAlignment IWinView.HorizontalAlignment { get => base.HorizontalAlignment; set => base.HorizontalAlignment = value; }
	/// <inheritdoc />
	bool IWinView.IsFocused => base.IsFocused;
	/// <inheritdoc />
	bool IWinView.IsVisible => base.IsVisible;
	/// <inheritdoc />
	Thickness IWinView.Margin { get => base.Margin; set => base.Margin = value; }
	/// <inheritdoc />
	double IWinView.MaxHeight { get => base.MaxHeight; set => base.MaxHeight = value; }
	/// <inheritdoc />
	double IWinView.MaxWidth { get => base.MaxWidth; set => base.MaxWidth = value; }
	/// <inheritdoc />
	double IWinView.MinHeight { get => base.MinHeight; set => base.MinHeight = value; }
	/// <inheritdoc />
	double IWinView.MinWidth { get => base.MinWidth; set => base.MinWidth = value; }
	/// <inheritdoc />
	object IWinView.Tag { get => base.Tag; set => base.Tag = value; }
	/// <inheritdoc />
	VerticalAlignment IWinView.VerticalAlignment { get => base.VerticalAlignment; set => base.VerticalAlignment = value; }
	/// <inheritdoc />
	Visibility IWinView.Visibility { get => base.Visibility; set => base.Visibility = value; }
	/// <inheritdoc />
	double IWinView.Width { get => base.Width; set => base.Width = value; }
	/// <inheritdoc />
	event DependencyPropertyChangedEventHandler IWinView.DataContextChanged { add => base.DataContextChanged += value; remove => base.DataContextChanged -= value; }
	/// <inheritdoc />
	event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged { add => base.IsVisibleChanged += value; remove => base.IsVisibleChanged -= value; }
	/// <inheritdoc />
	event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown { add => base.MouseDown += value; remove => base.MouseDown -= value; }
	/// <inheritdoc />
	event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp { add => base.MouseUp += value; remove => base.MouseUp -= value; }
	/// <inheritdoc />
	event RoutedEventHandler IWinView.Loaded { add => base.Loaded += value; remove => base.Loaded -= value; }

	/// <inheritdoc />
	bool IWinView.IsLoaded => base.IsLoaded;
	#endregion IWinView
}
