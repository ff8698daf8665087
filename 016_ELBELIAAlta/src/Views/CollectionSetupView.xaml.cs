using DorneBex.Core;
using DorneBex.Mvvm;

using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for CollectionSetupView.xaml
	/// </summary>
	[AutoView(typeof(ViewModels.CollectionSetupViewModel))]
	public partial class CollectionSetupView : UserControl, DorneBex.Wpf.IWinView<ViewModels.CollectionSetupViewModel>
	{
		#region VARIABLES

		/// <summary>
		/// backing field for <see cref="ViewModel"/> and <see cref="BindViewModel"/>
		/// </summary>
		private ViewModels.CollectionSetupViewModel _boundViewModel;

		#endregion VARIABLES

		#region CONSTRUCTION

		/// <summary>
		/// Construction
		/// </summary>
		public CollectionSetupView()
		{
			InitializeComponent();
		}

		#endregion CONSTRUCTION

		#region IVIEW

		#region PROPERTIES

		/// <summary>
		/// the bound <see cref="IWinView{TModel}.ViewModel"/>, or <see langword="default"/> if not bound
		/// </summary>
		public new ViewModels.CollectionSetupViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

		/// <summary>
		/// the bound <see cref="IWinView{TModel}.ViewModel"/>, or <see langword="default"/> if not bound
		/// </summary>
		DorneBex.Mvvm.ViewModel.IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

		#endregion PROPERTIES

		#region METHODS

		/// <summary>
		/// binds <paramref name="viewModel"/> to this <see cref="CollectionSetupView"/> (i.e. does not set <see cref="UserControl.DataContext"/>)
		/// </summary>
		/// <param name="viewModel"></param>
		public void BindViewModel(ViewModels.CollectionSetupViewModel? viewModel)
		{
			// Handlers are detached from the current model, read from the field or else from a
			// matching DataContext, before the new one is stored, so binding the same model twice
			// leaves one subscription.
			if (ViewModel is not null)
			{
				ViewModel.Disposed -= WhenViewModelDisposed;
				ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
			}


			// Setting DataContext needs the UI thread; from other threads the same steps run
			// through a blocking Dispatcher.Invoke, so the caller sees the bind finished on
			// return.
			if (Dispatcher.CheckAccess())
			{
				_boundViewModel = viewModel;
				DataContext = viewModel;

				// A null model clears the binding and DataContext and attaches no handlers.
				if (viewModel is not null)
				{
					viewModel.Disposed += WhenViewModelDisposed;
					viewModel.PropertyChanged += WhenViewModelPropertyChanged;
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
					}
				});
			}
		}

		/// <summary>
		/// gets <see cref="UserControl.DataContext"/> value or <see langword="default"/> without generating a cast exception if the value is invalid
		/// </summary>
		/// <returns></returns>
		private ViewModels.CollectionSetupViewModel? SafeCastDataContext()
		{
			// Reading DataContext off the UI thread blocks on Invoke; a value of another type
			// yields null rather than a cast exception.
			if (Dispatcher.CheckAccess())
				return DataContext as ViewModels.CollectionSetupViewModel;

			return Dispatcher.Invoke(() =>
			{
				return DataContext as ViewModels.CollectionSetupViewModel;
			});
		}

		/// <summary>
		/// binds <paramref name="viewModel"/> to this <see cref="CollectionSetupView"/> (i.e. does not set <see cref="UserControl.DataContext"/>)
		/// </summary>
		/// <param name="viewModel"></param>
		void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel viewModel)
			=> BindViewModel((ViewModels.CollectionSetupViewModel)viewModel);

		/// <summary>
		/// removes event handlers from an un-bound <see cref="DorneBex.Mvvm.ViewModel.ViewModelBase"/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WhenViewModelDisposed(object sender, System.EventArgs e)
		{
			// Only Disposed is unhooked when the model is disposed; PropertyChanged stays attached
			// until the view is rebound.
			if (sender is not ViewModels.CollectionSetupViewModel viewModel)
				return;

			viewModel.Disposed -= WhenViewModelDisposed;
		}

		/// <summary>
		/// event handler for <see cref="ViewModels.CollectionSetupViewModel.PropertyChanged"/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (sender is not ViewModels.CollectionSetupViewModel viewModel)
				return;
		}

		#endregion METHODS

		#region IWINVIEW

		/// <summary>
		/// The IWinView members below forward to the base UserControl members, so both views expose
		/// the same values.
		/// </summary>
		double DorneBex.Wpf.IWinView.ActualHeight
			=> base.ActualHeight;

		double DorneBex.Wpf.IWinView.ActualWidth 
			=> base.ActualWidth;

		double DorneBex.Wpf.IWinView.Height
		{
			get => base.Height;
			set => base.Height = value;
		}

		HorizontalAlignment DorneBex.Wpf.IWinView.HorizontalAlignment
		{
			get => base.HorizontalAlignment;
			set => base.HorizontalAlignment = value;
		}

		bool DorneBex.Wpf.IWinView.IsFocused 
			=> base.IsFocused;

		bool DorneBex.Wpf.IWinView.IsVisible 
			=> base.IsVisible;

		Thickness DorneBex.Wpf.IWinView.Margin 
		{ 
			get => base.Margin;
			set => base.Margin = value;
		}

		double DorneBex.Wpf.IWinView.MaxHeight
		{
			get => base.MaxHeight;
			set => base.MaxHeight = value;
		}
		double DorneBex.Wpf.IWinView.MaxWidth
		{
			get => base.MaxWidth;
			set => base.MaxWidth = value;
		}
		double DorneBex.Wpf.IWinView.MinHeight
		{
			get => base.MinHeight;
			set => base.MinHeight = value;
		}
		double DorneBex.Wpf.IWinView.MinWidth
		{
			get => base.MinWidth;
			set => base.MinWidth = value;
		}

		/// <summary>
		/// arbitrary data associated with the view
		/// </summary>
		object DorneBex.Wpf.IWinView.Tag 
		{ 
			get => base.Tag;
			set => base.Tag = value;
		}

		VerticalAlignment DorneBex.Wpf.IWinView.VerticalAlignment
		{
			get => base.VerticalAlignment;
			set => base.VerticalAlignment = value;
		}

		Visibility DorneBex.Wpf.IWinView.Visibility
		{
			get => base.Visibility;
			set => base.Visibility = value;
		}

		double DorneBex.Wpf.IWinView.Width
		{
			get => base.Width;
			set => base.Width = value;
		}

		/// <summary>
		/// indicates whether the <see cref="UserControl"/> is loaded in the visual tree
		/// </summary>
		bool DorneBex.Wpf.IWinView.IsLoaded
			=> base.IsLoaded;

		/// <summary>
		/// event raised when <see cref="FrameworkElement.DataContext"/> value changes
		/// </summary>
		event DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.DataContextChanged
		{
			add => base.DataContextChanged += value;
			remove => base.DataContextChanged -= value;
		}

		/// <summary>
		/// event raised when IsVisible property value changes
		/// </summary>
		event DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.IsVisibleChanged
		{
			add => base.IsVisibleChanged += value;
			remove => base.IsVisibleChanged -= value;
		}

		/// <summary>
		/// event raised when a mouse button is pressed while the mouse pointer is over this <see cref="UIElement"/>
		/// </summary>
		event System.Windows.Input.MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseDown
		{
			add => base.MouseDown += value;
			remove => base.MouseDown -= value;
		}

		/// <summary>
		/// event raised when a mouse button is released while the mouse pointer is over this <see cref="UIElement"/>
		/// </summary>
		event System.Windows.Input.MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseUp
		{
			add => base.MouseUp += value;
			remove => base.MouseUp -= value;
		}

		event System.Windows.RoutedEventHandler DorneBex.Wpf.IWinView.Loaded
		{
			add => base.Loaded += value;
			remove => base.Loaded -= value;
		}

		#endregion IWINVIEW
		#endregion IVIEW
	}
}
