/*
 * Code-behind for the user control bound to ShpMapImportViewModel, which registers itself with the
 * DorneBex view system through IView and IWinView. Binding goes through BindViewModel: it releases
 * event handlers on the previous view model, then assigns the new one to a private field and to
 * DataContext on the UI thread and hooks its Disposed and PropertyChanged events. Reads of
 * ViewModel prefer that field and otherwise cast DataContext, and the IWinView members are thin
 * pass-throughs to the control.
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
	/// Interaction logic for ShpMapImportView.xaml
	/// </summary>
	[AutoView(typeof(ShpMapImportViewModel))]
	public partial class ShpMapImportView : UserControl, IView<ShpMapImportViewModel>, IWinView<ShpMapImportViewModel>
	{
		/// <summary>
		/// Holds the view model given to BindViewModel; null until the first bind, when the
		/// ViewModel getter uses DataContext instead.
		/// </summary>
		private ShpMapImportViewModel? _boundViewModel;

		public ShpMapImportView()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// A null result is possible when no view model was bound and DataContext holds some other
		/// object or nothing.
		/// </summary>
		public ShpMapImportViewModel ViewModel => this._boundViewModel ?? this.SafeCastDataContext();
		
		IViewModel DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

		/// <summary>
		/// Unsubscribe must happen first: the getter still returns the old instance here, and after
		/// the assignment it would return the new one.
		/// </summary>
		public void BindViewModel(ShpMapImportViewModel viewModel)
		{
			if (this.ViewModel is not null)
			{
				this.ViewModel.Disposed -= this.WhenViewModelDisposed;
				this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
			}
			// Both branches do the same work; when called off the UI thread, the synchronous
			// Dispatcher.Invoke makes the new view model visible to the caller on return.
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
		
		/// <summary>
		/// Reading DataContext also requires the UI thread, so a background caller waits on
		/// Dispatcher.Invoke for the cast result.
		/// </summary>
		private ShpMapImportViewModel? SafeCastDataContext()
		{
			if (this.Dispatcher.CheckAccess())
			{
				return this.DataContext as ShpMapImportViewModel;
			}
			
			return this.Dispatcher.Invoke(() => this.DataContext as ShpMapImportViewModel);
		}
		
		/// <summary>
		/// A non-ShpMapImportViewModel argument makes this cast throw InvalidCastException; null is
		/// allowed and clears the binding.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
		{
			this.BindViewModel((ShpMapImportViewModel)viewModel);
		}
		
		/// <summary>
		/// Only the Disposed handler is released here; the field, DataContext and the
		/// PropertyChanged handler are left as they are.
		/// </summary>
		private void WhenViewModelDisposed(object? sender, EventArgs e)
		{
			if (sender is not ShpMapImportViewModel viewModel)
			{
				return;
			}
			
			viewModel.Disposed -= this.WhenViewModelDisposed;
		}
		
		private void WhenViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (sender is not ShpMapImportViewModel viewModel)
			{
				return;
			}
		}
		
		#region IWinView Wrappers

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
		
		/// <summary>
		/// Event members add and remove handlers on the control's own routed and
		/// dependency-property events, so removal through IWinView needs the same delegate that was
		/// added.
		/// </summary>
		event RoutedEventHandler IWinView.Loaded
		{
			add => this.Loaded += value;
			remove => this.Loaded -= value;
		}

		#endregion
	}
}
