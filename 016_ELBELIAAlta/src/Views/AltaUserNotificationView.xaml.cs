/*
 * Code-behind for a user control that shows a UserNotificationViewModel. BindViewModel stores the
 * model in both _boundViewModel and DataContext, switching to the control's Dispatcher thread when
 * it is called from another thread. It also swaps the Disposed and PropertyChanged subscriptions
 * from the old model to the new one. The IWinView members forward sizes, layout, visibility and
 * input events to the UserControl's own members.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
	/// <summary>
	/// Interaction logic for AltaUserNotificationView.xaml
	/// </summary>
	[AutoView(typeof(UserNotificationViewModel))]
	public partial class AltaUserNotificationView : UserControl, IView<UserNotificationViewModel>, IWinView<UserNotificationViewModel>
	{
		#region Fields

		/// <summary>
		/// Set only by BindViewModel; while it is null, ViewModel falls back to whatever
		/// DataContext holds, such as a model inherited or bound in XAML.
		/// </summary>
		private UserNotificationViewModel _boundViewModel;

		#endregion

		#region Constructors
		
		/// <summary>
		/// Default Constrcutor
		/// </summary>
		public AltaUserNotificationView()
		{
			InitializeComponent();
		}
		#endregion

		#region Implementation of IView<UserNotificationViewModel>

		/// <summary>
		/// Returns the <see cref="IViewModel"/> bound to this View.
		/// </summary>
		public UserNotificationViewModel ViewModel => _boundViewModel ?? SafeCastDataContext();
		
		/// <summary>
		/// Non-generic IView access to the same typed model, for callers that hold only IView.
		/// </summary>
		IViewModel DorneBex.Mvvm.IView.ViewModel => ViewModel;

		/// <summary>
		/// Binds a <see cref="ViewModel"/> to this View.
		/// </summary>
		/// <param name="viewModel">
		/// </param>
		public void BindViewModel(UserNotificationViewModel viewModel)
		{
			#region Event Subscriptions

			// Unhooks the current model first, so rebinding the same instance still leaves one
			// subscription per event. Reading ViewModel here may itself marshal to the UI thread
			// through SafeCastDataContext.
			if (ViewModel != null)
			{
				ViewModel.Disposed -= WhenViewModelDisposed;
				ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
			}
			
			// DataContext belongs to the control's thread: on that thread it is set directly,
			// otherwise Dispatcher.Invoke runs the same steps there and blocks until they finish.
			if (Dispatcher.CheckAccess())
			{
				_boundViewModel = viewModel;
				DataContext = viewModel;

				// A null model clears the stored reference and DataContext and subscribes to
				// nothing.
				if (viewModel != null)
				{
					viewModel.Disposed += WhenViewModelDisposed;
					viewModel.PropertyChanged += WhenViewModelPropertyChanged;
				}
			}
			else
			{
				Dispatcher.Invoke(delegate
				{
					_boundViewModel = viewModel;
					DataContext = viewModel;

					if (viewModel != null)
					{
						viewModel.Disposed += WhenViewModelDisposed;
						viewModel.PropertyChanged += WhenViewModelPropertyChanged;
					}
				});
			}
			#endregion
		}
		/// <summary>
		/// Yields DataContext when it is a UserNotificationViewModel and null otherwise, reading it
		/// on the UI thread because dependency properties reject reads from other threads.
		/// </summary>
		private UserNotificationViewModel SafeCastDataContext()
		{
			if (Dispatcher.CheckAccess())
				return DataContext as UserNotificationViewModel;
			else
			{
				return Dispatcher.Invoke(() => DataContext as UserNotificationViewModel);
			}
		}
		/// <summary>
		/// The cast makes a model of another type throw InvalidCastException, while null passes
		/// through and unbinds.
		/// </summary>
		void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) =>
			BindViewModel((UserNotificationViewModel)viewModel);

		#endregion

		#region Event Handlers

		
		/// <summary>
		/// Handles clean up for the <see cref="ViewModel"/>. Called when the 
		/// <see cref="ViewModel"/> is disposed. 
		/// </summary>
		private void WhenViewModelDisposed(object sender, EventArgs e)
		{
			if (sender is not UserNotificationViewModel observableObject)
			{
				return;
			}

			// Removes this handler so the disposed model keeps no Disposed callback into the view.
			observableObject.Disposed -= WhenViewModelDisposed;
		}

		/// <summary>
		/// Handles property changes for the <see cref="ViewModel"/>.
		/// </summary>
		private void WhenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is not UserNotificationViewModel observableObject)
			{
				return;
			}
		}

		#endregion

		#region Implementation of IWinView
		/// <summary>
		/// Each IWinView member reads or writes the control's property of the same name.
		/// </summary>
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

		object IWinView.Tag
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

		/// <summary>
		/// Event accessors add and remove handlers on the control's own events.
		/// </summary>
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

		event System.Windows.Input.MouseButtonEventHandler IWinView.MouseDown
		{
			add => MouseDown += value;
			remove => MouseDown -= value;
		}

		event System.Windows.Input.MouseButtonEventHandler IWinView.MouseUp
		{
			add => MouseUp += value;
			remove => MouseUp -= value;
		}

		event RoutedEventHandler IWinView.Loaded
		{
			add => Loaded += value;
			remove => Loaded -= value;
		}

		#endregion
	}
}
