/*
 * Code-behind for a lightbox control that displays a SpatialAttributeSelectorViewModel and keeps
 * its selected item scrolled into view. Like the other views, BindViewModel places the view model
 * in a field and in DataContext on the UI thread and subscribes to its Disposed and
 * PropertyChanged events. When the ItemsControl element loads, the control brings the selected
 * item's container into view and subscribes to the container generator so it can try again
 * whenever the items change. The IWinView region forwards layout properties and events to the
 * inherited UserControl.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for SpatialAttributeSelectorLightbox.xaml
	/// </summary>
	[AutoView(typeof(SpatialAttributeSelectorViewModel))]
	public partial class SpatialAttributeSelectorLightbox : UserControl, IView, IView<SpatialAttributeSelectorViewModel>, IWinView<SpatialAttributeSelectorViewModel>
	{
		/// <summary>
		/// Filled by BindViewModel and read first by ViewModel, which falls back to a DataContext
		/// cast while this is null.
		/// </summary>
		private SpatialAttributeSelectorViewModel? _boundViewModel;

		public SpatialAttributeSelectorLightbox()
		{
			this.InitializeComponent();
		}
		
		public SpatialAttributeSelectorViewModel ViewModel => this._boundViewModel ?? this.SafeCastDataContext();
		
		IViewModel DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

		/// <summary>
		/// The old view model's handlers are removed before the new one is stored, so repeated
		/// binds do not stack subscriptions; a null argument unbinds.
		/// </summary>
		public void BindViewModel(SpatialAttributeSelectorViewModel viewModel)
		{
			if (this.ViewModel is not null)
			{
				this.ViewModel.Disposed -= this.WhenViewModelDisposed;
				this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
			}
			// Setting DataContext off the UI thread is not allowed, hence the Dispatcher.Invoke
			// branch, which blocks until the assignment and subscriptions are done.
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
		
		private SpatialAttributeSelectorViewModel? SafeCastDataContext()
		{
			if (this.Dispatcher.CheckAccess())
			{
				return this.DataContext as SpatialAttributeSelectorViewModel;
			}
			
			return this.Dispatcher.Invoke(() => this.DataContext as SpatialAttributeSelectorViewModel);
		}
		
		/// <summary>
		/// Entry point for untyped callers; any view model of another type throws
		/// InvalidCastException at this cast.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
		{
			this.BindViewModel((SpatialAttributeSelectorViewModel)viewModel);
		}
		
		/// <summary>
		/// Releases only the Disposed subscription; PropertyChanged stays attached and ViewModel
		/// keeps returning the disposed instance until the next bind.
		/// </summary>
		private void WhenViewModelDisposed(object? sender, EventArgs e)
		{
			if (sender is not SpatialAttributeSelectorViewModel viewModel)
			{
				return;
			}
			
			viewModel.Disposed -= this.WhenViewModelDisposed;
		}
		
		private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (sender is not SpatialAttributeSelectorViewModel viewModel)
			{
				return;
			}
		}

		/// <summary>
		/// Runs when the ItemsControl element loads; ViewModel is dereferenced without a null
		/// check, so a view model must be available by then.
		/// </summary>
		private void WhenItemsControlLoaded(object? sender, RoutedEventArgs e)
		{
			// Containers can appear after load, for example when generation is deferred, so later
			// changes are handled by WhenItemsChange.
			ItemsControl.ItemContainerGenerator.ItemsChanged += this.WhenItemsChange;
			if (ViewModel.SelectedItem is not null)
			{
				// ContainerFromItem returns null while no container exists for the item, in which
				// case nothing scrolls now and WhenItemsChange tries again.
				if (ItemsControl.ItemContainerGenerator.ContainerFromItem(ViewModel.SelectedItem) is FrameworkElement fe)
				{
					fe.BringIntoView();
				}
			}
		}
		
		/// <summary>
		/// Repeats the scroll on every generator change, so a selected item whose container is
		/// created late is still brought into view once it exists.
		/// </summary>
		private void WhenItemsChange(object? sender, ItemsChangedEventArgs e)
		{
			if (ViewModel.SelectedItem is not null)
			{
				if (ItemsControl.ItemContainerGenerator.ContainerFromItem(ViewModel.SelectedItem) is FrameworkElement fe)
				{
					fe.BringIntoView();
				}
			}
		}
		
		#region IWinView Wrappers

		/// <summary>
		/// Each IWinView member below is a direct pass-through to the UserControl property or event
		/// of the same name.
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
