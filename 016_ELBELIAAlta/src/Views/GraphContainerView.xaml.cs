using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.Views
{
	[AutoView(typeof(GraphContainerViewModel))]
	public partial class GraphContainerView : UserControl, IWinView<GraphContainerViewModel>
	{
		private GraphContainerViewModel _boundViewModel = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphContainerView"/> class.
		/// </summary>
		public GraphContainerView()
		{
			InitializeComponent();
		}



		/// <summary>
		/// Gets the bound view model.
		/// This may be null even when a view model has been bound in the case that the view models then view linking system is used.
		/// In this case use the <see cref="DataContext"/> or <see cref="DorneBex.Mvvm.IView.ViewModel"/> instead.
		/// </summary>
		public GraphContainerViewModel ViewModel
		{
			// An explicitly bound view model wins; otherwise the DataContext is used, which is how
			// a view model set only through the view linking system is still found.
			get { return _boundViewModel ?? SafeCastDataContext(); }
		}

		IViewModel DorneBex.Mvvm.IView.ViewModel
		{
			get { return ViewModel; }
		}



		/// <summary>
		/// Binds a view model to the view.
		/// This may be called externally, or internally via the view linking system (<see cref="DorneBex.Mvvm.IView.BindViewModel"/>).
		/// </summary>
		/// <param name="viewModel">The view model to bind. May be null.</param>
		public void BindViewModel(GraphContainerViewModel viewModel)
		{
			// unregister from old view models view model
			if (ViewModel != null)
			{
				// Unsubscribing through ViewModel means a view model set only as DataContext is
				// also released, so rebinding never leaves the old instance holding handlers on
				// this view.
				ViewModel.Disposed -= WhenViewModelDisposed;
				ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
			}

			// set view models data context and actual view model reference.
			if (Dispatcher.CheckAccess())
			{
				_boundViewModel = viewModel;
				DataContext = viewModel;
			
				// register on view model if needed and register
				if (viewModel != null)
				{
					viewModel.Disposed += WhenViewModelDisposed;
					viewModel.PropertyChanged += WhenViewModelPropertyChanged;
				}
			}
			else
			{
				// Invoke blocks until the UI thread has stored the view model and subscribed, so
				// after a call from a worker thread returns, ViewModel already reflects the new
				// instance.
				Dispatcher.Invoke(() =>
				{
					_boundViewModel = viewModel;
					DataContext = viewModel;
				
					// register on view model if needed and register
					if (viewModel != null)
					{
						viewModel.Disposed += WhenViewModelDisposed;
						viewModel.PropertyChanged += WhenViewModelPropertyChanged;
					}
				});
			}
		}

		private GraphContainerViewModel SafeCastDataContext()
		{
			// DataContext is a dependency property and can only be read on the UI thread, so
			// off-thread callers are marshalled through the dispatcher.
			if (Dispatcher.CheckAccess())
			{
				return DataContext as GraphContainerViewModel;
			}

			return Dispatcher.Invoke(() =>
			{
				return DataContext as GraphContainerViewModel;
			});
		}

		void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel)
		{
			// A view model of any other type throws InvalidCastException here; null passes through
			// and unbinds the view.
			BindViewModel((GraphContainerViewModel)viewModel);
		}



		private void WhenViewModelDisposed(object sender, EventArgs e)
		{
			// Events raised by anything other than the graph container view model are ignored.
			if (sender is not GraphContainerViewModel viewModel)
			{
				return;
			}

			// Only the Disposed handler is removed; the field and DataContext keep the disposed
			// instance until another bind replaces it.
			viewModel.Disposed -= WhenViewModelDisposed;
		}



		private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is not GraphContainerViewModel viewModel)
			{
				return;
			}
		}



		/// <summary>
		/// The IWinView members below forward to the matching UserControl members so the view
		/// framework can size, place and listen to this view without a WPF dependency.
		/// </summary>
		double IWinView.ActualHeight
		{
			get { return ActualHeight; }
		}

		double IWinView.ActualWidth
		{
			get { return ActualWidth; }
		}

		double IWinView.Height
		{
			get { return Height; }
			set { Height = value; }
		}

		HorizontalAlignment IWinView.HorizontalAlignment
		{
			get { return HorizontalAlignment; }
			set { HorizontalAlignment = value; }
		}

		bool IWinView.IsFocused
		{
			get { return IsFocused; }
		}

		bool IWinView.IsVisible
		{
			get { return IsVisible; }
		}

		Thickness IWinView.Margin
		{
			get { return Margin; }
			set { Margin = value; }
		}

		double IWinView.MaxHeight
		{
			get { return MaxHeight; }
			set { MaxHeight = value; }
		}

		double IWinView.MaxWidth
		{
			get { return MaxWidth; }
			set { MaxWidth = value; }
		}

		double IWinView.MinHeight
		{
			get { return MinHeight; }
			set { MinHeight = value; }
		}

		double IWinView.MinWidth
		{
			get { return MinWidth; }
			set { MinWidth = value; }
		}

		object IWinView.Tag
		{
			get { return Tag; }
			set { Tag = value; }
		}

		VerticalAlignment IWinView.VerticalAlignment
		{
			get { return VerticalAlignment; }
			set { VerticalAlignment = value; }
		}

		Visibility IWinView.Visibility
		{
			get { return Visibility; }
			set { Visibility = value; }
		}

		double IWinView.Width
		{
			get { return Width; }
			set { Width = value; }
		}

		bool IWinView.IsLoaded
		{
			get { return IsLoaded; }
		}



		event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
		{
			add { DataContextChanged += value; }
			remove { DataContextChanged -= value; }
		}

		event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
		{
			add { IsVisibleChanged += value; }
			remove { IsVisibleChanged -= value; }
		}

		event MouseButtonEventHandler IWinView.MouseDown
		{
			add { MouseDown += value; }
			remove { MouseDown -= value; }
		}

		event MouseButtonEventHandler IWinView.MouseUp
		{
			add { MouseUp += value; }
			remove { MouseUp -= value; }
		}

		event RoutedEventHandler IWinView.Loaded
		{
			add { Loaded += value; }
			remove { Loaded -= value; }
		}
	}
}
