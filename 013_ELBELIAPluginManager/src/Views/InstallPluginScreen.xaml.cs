/*
 * Hosts the plugin installation screen and lets it be handled as an IView. The typed ViewModel is
 * a dependency property defaulting to null, separate from DataContext: setting one does not set
 * the other in this code. Every IView member is implemented explicitly by forwarding to the
 * control's own WPF property or event of the same name, so they are reached only through an IView
 * reference.
 */
using System.Windows;
using ELBELIA.PluginManager.ViewModels;
using ELBELIA.Alta.Views;
using System.Windows.Controls;

namespace ELBELIA.PluginManager.Views
{
	/// <summary>
	/// Interaction logic for InstallPluginScreen.xaml
	/// </summary>
	public partial class InstallPluginScreen : UserControl, IView<InstallPluginViewModel>
	{
		public InstallPluginScreen()
		{
			this.InitializeComponent();
		}

		public InstallPluginViewModel ViewModel
		{
			get => (InstallPluginViewModel)GetValue(ViewModelProperty);
			// Stored through SetValue so it can take part in bindings and change notification like
			// any dependency property.
			set => SetValue(ViewModelProperty, value);
		}

		////dependency properties///////////////////////////////////////////////////////////////////////////////////////
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(InstallPluginViewModel), typeof(InstallPluginScreen), new PropertyMetadata(null));

		#region Implementation of IView

		object IView.DataContext
		{
			get => DataContext;
			set => DataContext = value;
		}

		/// <summary>
		/// Handlers go straight onto the control's own event, so removing one through IView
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
		/// Read-only because WPF computes these values during layout.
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
