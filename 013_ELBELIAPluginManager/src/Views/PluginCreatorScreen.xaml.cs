/*
 * Hosts the plugin-creation screen and handles its two file-picking buttons, forwarding the IView
 * members to the control as the installation screen does. The image button lets the user pick one
 * existing .jpg, .jpeg or .png file, starting in Locations.MelbevoPluginDirectory, and stores its
 * path in the view model. The add-file button lets the user pick any number of files and hands
 * each path to the view model's AddFileCommand. Both handlers need ViewModel to be set before the
 * buttons are clicked.
 */
using System.Windows;
using System.Windows.Controls;
using ELBELIA.Alta.Views;
using ELBELIA.Alta;
using ELBELIA.PluginManager.ViewModels;
using Microsoft.Win32;

namespace ELBELIA.PluginManager.Views
{
	/// <summary>
	/// Interaction logic for PluginCreatorScreen.xaml
	/// </summary>
	public partial class PluginCreatorScreen : UserControl, IView<PluginCreatorViewModel>
	{
		public PluginCreatorScreen()
		{
			this.InitializeComponent();
		}

		public PluginCreatorViewModel ViewModel
		{
			get => (PluginCreatorViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		private void OnBrowseImageFileClick(object sender, RoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
			{
				CheckPathExists = true,
				CheckFileExists = true,
				Multiselect = false,
				Filter = "Image Files|*.jpg;*.jpeg;*.png;",
				InitialDirectory = Locations.MelbevoPluginDirectory
			};
			// Cancelling or closing the dialog makes ShowDialog return false, so the view model is
			// left unchanged.
			if (openFileDialog.ShowDialog().Value && openFileDialog.FileName != null)
			{
				ViewModel.ImageFilePath = openFileDialog.FileName;
			}
		}

		private void OnAddFileButtonClicked(object sender, RoutedEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
			{
				Multiselect = true
			};
			if (openFileDialog.ShowDialog().Value && openFileDialog.FileNames != null)
			{
				foreach (var path in openFileDialog.FileNames)
				{
					// Each path is checked on its own, so the command decides which files it
					// accepts, and rejected ones are skipped without any message.
					if (ViewModel.AddFileCommand.CanExecute(path))
					{
						ViewModel.AddFileCommand.Execute(path);
					}
				}
			}
		}

		////dependency properties///////////////////////////////////////////////////////////////////////////////////////
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(PluginCreatorViewModel), typeof(PluginCreatorScreen), new PropertyMetadata(null));

		#region Implementation of IView

		object IView.DataContext
		{
			get => DataContext;
			set => DataContext = value;
		}

		/// <summary>
		/// Handlers attach directly to the control's own event, so removing one through IView
		/// detaches the same handler.
		/// </summary>
		event DependencyPropertyChangedEventHandler IView.DataContextChanged
		{
			add => DataContextChanged += value;
			remove => DataContextChanged -= value;
		}

		object IView.Tag
		{
			get => Tag;
			set => Tag = value;
		}

		/// <summary>
		/// Read-only since WPF computes these from layout.
		/// </summary>
		double IView.ActualWidth => ActualWidth;

		double IView.ActualHeight => ActualHeight;

		double IView.MinWidth
		{
			get => MinWidth;
			set => MinWidth = value;
		}

		double IView.MaxWidth
		{
			get => MaxWidth;
			set => MaxWidth = value;
		}

		double IView.MinHeight
		{
			get => MinHeight;
			set => MinHeight = value;
		}

		double IView.MaxHeight
		{
			get => MaxHeight;
			set => MaxHeight = value;
		}

		bool IView.IsFocused => IsFocused;

		bool IView.IsVisible => IsVisible;

		Visibility IView.Visibility
		{
			get => Visibility;
			set => Visibility = value;
		}

		HorizontalAlignment IView.HorizontalAlignment
		{
			get => HorizontalAlignment;
			set => HorizontalAlignment = value;
		}

		VerticalAlignment IView.VerticalAlignment
		{
			get => VerticalAlignment;
			set => VerticalAlignment = value;
		}

		Thickness IView.Margin
		{
			get => Margin;
			set => Margin = value;
		}

		event System.Windows.Input.MouseButtonEventHandler IView.MouseDown
		{
			add => MouseDown += value;
			remove => MouseDown -= value;
		}

		event System.Windows.Input.MouseButtonEventHandler IView.MouseUp
		{
			add => MouseUp += value;
			remove => MouseUp -= value;
		}

		event DependencyPropertyChangedEventHandler IView.IsVisibleChanged
		{
			add => IsVisibleChanged += value;
			remove => IsVisibleChanged -= value;
		}


		#endregion
	}
}
