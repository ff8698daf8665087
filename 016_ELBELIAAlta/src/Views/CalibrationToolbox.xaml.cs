using DorneBex.Core;
using DorneBex.Mvvm;

using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for CalibrationToolbox.xaml
	/// </summary>
	[AutoView(typeof(ViewModels.CalibratorViewModel))]
	public partial class CalibrationToolbox : UserControl, DorneBex.Wpf.IWinView<ViewModels.CalibratorViewModel>, ELBELIA.Alta.Views.IView
	{
		#region VARIABLES

		/// <summary>
		/// backing field for <see cref="ViewModel"/> and <see cref="BindViewModel"/>
		/// </summary>
		private ViewModels.CalibratorViewModel _boundViewModel;

		#endregion VARIABLES

		#region CONSTRUCTION

		/// <summary>
		/// Construction
		/// </summary>
		public CalibrationToolbox()
		{
			InitializeComponent();
		}

		#endregion CONSTRUCTION

		#region METHODS

		/// <summary>
		/// called when <see cref="MediaElement"/> is done playing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void OnVideoEnded(object sender, RoutedEventArgs e)
		{
			// Only a MediaElement sender is looped; any other sender is ignored, so the handler
			// never throws on an unexpected source.
			if (sender is MediaElement video)
			{
				// MediaElement reports the end but does not loop by itself; the pause holds the
				// last frame on screen for 1.5 s before the video starts again from the beginning.
				await Task.Delay(1500);

				// restart
				video.Position = System.TimeSpan.Zero;
			}
		}

		/// <summary>
		/// called when <see cref="MediaElement"/> fails to play a video
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnVideoFailed(object sender, ExceptionRoutedEventArgs e)
		{
			// A failed video is only logged; the control stays in place and shows no frame, and
			// nothing is retried.
			Trace.TraceError(e.ErrorException.Message);
		}

		/// <summary>
		/// called when the <see cref="MediaElement"/> video is finished loading
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnVideoLoaded(object sender, RoutedEventArgs e)
		{
			// With LoadedBehavior set to Manual, nothing plays until Play is called, so playback
			// starts here once the element is in the visual tree.
			if(e.Source is MediaElement video)
				video?.Play();
		}
		#endregion METHODS

		#region IVIEW

		#region PROPERTIES

		/// <summary>
		/// the bound <see cref="IWinView{TModel}.ViewModel"/>, or <see langword="default"/> if not bound
		/// </summary>
		public new ViewModels.CalibratorViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();

		/// <summary>
		/// the bound <see cref="IWinView{TModel}.ViewModel"/>, or <see langword="default"/> if not bound
		/// </summary>
		DorneBex.Mvvm.ViewModel.IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

		#endregion PROPERTIES

		#region METHODS

		/// <summary>
		/// binds <paramref name="viewModel"/> to this <see cref="CalibrationToolbox"/> (i.e. does not set <see cref="UserControl.DataContext"/>)
		/// </summary>
		/// <param name="viewModel"></param>
		public void BindViewModel(ViewModels.CalibratorViewModel viewModel)
		{
			// Handlers are detached from whatever is bound now, either the field or a matching
			// DataContext, before the new model replaces it, so a rebind to the same model does
			// not attach its handlers twice.
			if (ViewModel is not null)
			{
				ViewModel.Disposed -= WhenViewModelDisposed;
				ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
			}


			// DataContext is a dependency property and may only be set on the thread that owns the
			// control; calls from other threads are marshalled with a blocking Invoke, so the bind
			// is complete when this method returns.
			if (Dispatcher.CheckAccess())
			{
				_boundViewModel = viewModel;
				DataContext = viewModel;

				// Passing null unbinds: the field and DataContext are cleared and no handlers are
				// attached.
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
		private ViewModels.CalibratorViewModel? SafeCastDataContext()
		{
			// DataContext must be read on the dispatcher thread; from any other thread this blocks
			// until the UI thread answers. A DataContext of another type gives null instead of an
			// exception.
			if(Dispatcher.CheckAccess())
				return DataContext as ViewModels.CalibratorViewModel;

			return Dispatcher.Invoke(() => 
			{
				return DataContext as ViewModels.CalibratorViewModel;
			});
		}

		/// <summary>
		/// binds <paramref name="viewModel"/> to this <see cref="CalibrationToolbox"/> (i.e. does not set <see cref="UserControl.DataContext"/>)
		/// </summary>
		/// <param name="viewModel"></param>
		void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel viewModel)
			=> BindViewModel((ViewModels.CalibratorViewModel)viewModel);

		/// <summary>
		/// removes event handlers from an un-bound <see cref="DorneBex.Mvvm.ViewModel.ViewModelBase"/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WhenViewModelDisposed(object sender, System.EventArgs e)
		{
			// Only the Disposed handler is removed here; the PropertyChanged handler stays
			// attached to the disposed model until the next BindViewModel call.
			if (sender is not ViewModels.CalibratorViewModel viewModel)
				return;

			viewModel.Disposed -= WhenViewModelDisposed;
		}

		/// <summary>
		/// event handler for <see cref="ViewModels.CalibratorViewModel.PropertyChanged"/>
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Ignores senders of any other type; the handler does nothing more for a matching
			// sender.
			if (sender is not ViewModels.CalibratorViewModel viewModel)
				return;
		}

		#endregion METHODS

		#region IWINVIEW

		/// <summary>
		/// The IWinView members below pass straight through to the UserControl's own properties and
		/// events, so the interface reads and writes the same values that layout and XAML use.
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

		event RoutedEventHandler DorneBex.Wpf.IWinView.Loaded
		{
			add => base.Loaded += value;
			remove => base.Loaded -= value;
		}

		#endregion IWINVIEW
		#endregion IVIEW
	}
}
