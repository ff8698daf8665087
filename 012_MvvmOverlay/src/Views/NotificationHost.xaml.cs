using System.Windows.Controls;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.Views
{
	/// <summary>
	/// Shows the user notifications sent through NotificationHub, one at a time, over the window.
	/// </summary>
	public partial class NotificationHost : UserControl
	{
		public NotificationHost()
		{
			InitializeComponent();
			DataContext = new UserNotificationViewModel();
		}
	}
}
