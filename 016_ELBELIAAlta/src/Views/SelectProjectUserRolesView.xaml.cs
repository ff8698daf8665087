/*
 * Code-behind for a user control that displays a SelectProjectUserRolesViewModel and presents
 * itself to the DorneBex MVVM layer through IView and IWinView. BindViewModel stores the view
 * model in a field and in DataContext, moving onto the UI thread when needed, and subscribes to
 * its Disposed and PropertyChanged events. The ViewModel getter reads the field first and falls
 * back to DataContext, and the IWinView region forwards layout members to the inherited
 * UserControl.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for SelectProjectUserRolesView.xaml
	/// </summary>
	[AutoView(typeof(SelectProjectUserRolesViewModel))]
	public partial class SelectProjectUserRolesView : UserControl, IView<SelectProjectUserRolesViewModel>, IWinView<SelectProjectUserRolesViewModel>
	{
		/// <summary>
		/// Set only by BindViewModel; until then ViewModel falls back to whatever DataContext
		/// holds, such as a value set from XAML or inherited from a parent.
		/// </summary>
		private SelectProjectUserRolesViewModel? _boundViewModel;

		public SelectProjectUserRolesView()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Yields null when nothing has been bound and DataContext is not a
		/// SelectProjectUserRolesViewModel, even though the declared type is non-nullable.
		/// </summary>
		public SelectProjectUserRolesViewModel ViewModel => this._boundViewModel ?? this.SafeCastDataContext();
		
		IViewModel DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

		/// <summary>
		/// Detaches from the current view model before attaching to the new one, so a rebind leaves
		/// no handlers on the old instance; passing null clears both the field and DataContext and
		/// subscribes nothing.
		/// </summary>
		public void BindViewModel(SelectProjectUserRolesViewModel viewModel)
		{
			// Goes through the getter, so with no bound field this unsubscribes from a view model
			// found in DataContext instead.
			if (this.ViewModel is not null)
			{
				this.ViewModel.Disposed -= this.WhenViewModelDisposed;
				this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
			}
			// DataContext is a dependency property that must be set on the UI thread; from another
			// thread, Dispatcher.Invoke runs the same steps there and blocks the caller until they
			// finish.
			if (this.Dispatcher.CheckAccess())
			{
				this._boundViewModel = viewModel;
				this.DataContext = viewModel;
				if (viewModel is not null)
				{
					viewModel.Disposed += this.WhenViewModelDisposed;
					viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
				}
			}
			else
			{
				this.Dispatcher.Invoke(() => {
					this._boundViewModel = viewModel;
					this.DataContext = viewModel;
					if (viewModel is not null)
					{
						viewModel.Disposed += this.WhenViewModelDisposed;
						viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
					}
				});
			}
		}
		
		private SelectProjectUserRolesViewModel? SafeCastDataContext()
		{
			if (this.Dispatcher.CheckAccess())
			{
				return this.DataContext as SelectProjectUserRolesViewModel;
			}
			
			return this.Dispatcher.Invoke(() => this.DataContext as SelectProjectUserRolesViewModel);
		}
		
		/// <summary>
		/// Untyped IView entry point; the cast throws InvalidCastException for any other view model
		/// type, while null passes through and unbinds.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
		{
			this.BindViewModel((SelectProjectUserRolesViewModel)viewModel);
		}
		
		/// <summary>
		/// Removes only the Disposed subscription; the PropertyChanged subscription and the stored
		/// field stay until BindViewModel runs again.
		/// </summary>
		private void WhenViewModelDisposed(object? sender, EventArgs e)
		{
			if (sender is not SelectProjectUserRolesViewModel viewModel)
			{
				return;
			}
			
			viewModel.Disposed -= this.WhenViewModelDisposed;
		}
		
		private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (sender is not SelectProjectUserRolesViewModel viewModel)
			{
				return;
			}
		}
		
		#region IWinView Wrappers

		/// <summary>
		/// Each IWinView member below reads or writes the inherited UserControl member of the same
		/// name, so values set through the interface are ordinary WPF layout properties and events.
		/// </summary>
		double IWinView.ActualHeight => this.ActualHeight;

		double IWinView.ActualWidth => this.ActualWidth;

		double IWinView.Height
		{
			get => this.Height;
			set => this.Height = value;
		}
		
		HorizontalAlignment IWinView.HorizontalAlignment
		{
			get => this.HorizontalAlignment;
			set => this.HorizontalAlignment = value;
		}
		
		bool IWinView.IsFocused => this.IsFocused;
		
		bool IWinView.IsVisible => this.IsVisible;
		
		Thickness IWinView.Margin
		{
			get => this.Margin;
			set => this.Margin = value;
		}
		
		double IWinView.MaxHeight
		{
			get => this.MaxHeight;
			set => this.MaxHeight = value;
		}
		
		double IWinView.MaxWidth
		{
			get => this.MaxWidth;
			set => this.MaxWidth = value;
		}
		
		double IWinView.MinHeight
		{
			get => this.MinHeight;
			set => this.MinHeight = value;
		}
		
		double IWinView.MinWidth
		{
			get => this.MinWidth;
			set => this.MinWidth = value;
		}
		
		object? IWinView.Tag
		{
			get => this.Tag;
			set => this.Tag = value;
		}
		
		VerticalAlignment IWinView.VerticalAlignment
		{
			get => this.VerticalAlignment;
			set => this.VerticalAlignment = value;
		}
		
		Visibility IWinView.Visibility
		{
			get => this.Visibility;
			set => this.Visibility = value;
		}
		
		double IWinView.Width
		{
			get => this.Width;
			set => this.Width = value;
		}
		
		bool IWinView.IsLoaded => this.IsLoaded;
		
		event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
		{
			add => this.DataContextChanged += value;
			remove => this.DataContextChanged -= value;
		}
		
		event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
		{
			add => this.IsVisibleChanged += value;
			remove => this.IsVisibleChanged -= value;
		}
		
		event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown
		{
			add => this.MouseDown += value;
			remove => this.MouseDown -= value;
		}
		
		event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp
		{
			add => this.MouseUp += value;
			remove => this.MouseUp -= value;
		}
		
		event RoutedEventHandler IWinView.Loaded
		{
			add => this.Loaded += value;
			remove => this.Loaded -= value;
		}

		#endregion
	}
}
