using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mvvm.Overlay.Views
{
	/// <summary>
	/// Interaction logic for ToastPanel.xaml
	/// </summary>
	public partial class ToastPanel
	{
		/// <summary>
		/// Both properties bind two-way by default, so panel changes flow back to the source
		/// without Mode=TwoWay in markup.
		/// </summary>
		public static DependencyProperty IsOutProperty = DependencyProperty.Register("IsOut", typeof(bool), typeof(ToastPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static DependencyProperty ShowPanelProperty = DependencyProperty.Register("ShowPanel", typeof(bool), typeof(ToastPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public ToastPanel()
		{
			InitializeComponent();
		}

		public bool IsOut
		{
			get { return (bool)GetValue(IsOutProperty); }
			set { SetValue(IsOutProperty, value); }
		}

		public bool ShowPanel
		{
			get { return (bool) GetValue(ShowPanelProperty); }
			set { SetValue(ShowPanelProperty, value); }
		}

		// causes the top-level panel inside the xaml ScrollViewer to scroll normally even when the mouse is over a child panel
		//(so you don't get "stuck" when you scroll in that child panel)
		private void WhenMouseWheelIsPreviewed(object sender, MouseWheelEventArgs e)
		{
			// The sender is always the ScrollViewer that this handler is attached to in the XAML.
			var scrollViewer = (ScrollViewer) sender;
			// Delta is positive when the wheel moves up, so subtracting it scrolls up. For
			// example, a Delta of 120 at offset 300 moves to 180.
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			// Marking the event handled stops inner panels from consuming the wheel as well.
			e.Handled = true;
		}
	}
}
