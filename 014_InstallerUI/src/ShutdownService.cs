using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Plugins;

namespace InstallerUI
{
	/// <summary>
	/// Shutdown coordination through the MVVM Light default messenger; observers register for the
	/// two message strings below.
	/// </summary>
	public static class ShutdownService
	{
		#region Constants

		/// <summary>
		/// Observers must register with this exact string value, so it cannot be changed on one
		/// side only.
		/// </summary>
		public const string ConfirmShutdownMessage = "ConfirmSutdown";
		public const string NotifyShutdownMessage = "NotifyShutdown";

		#endregion


		#region Public Methods

		/// <summary>
		/// Requests from all observers whether or not the host application can be shutdown.
		/// </summary>
		/// <returns></returns>
		public static bool CanShutdown()
		{
			// Any single observer answering true blocks shutdown; with no observers the answer is
			// always true.
			var shouldNotify = false;

			Messenger.Default.Send(new NotificationMessageAction<bool>(ConfirmShutdownMessage,
																	   (notify) => { shouldNotify |= notify; }));
			return !shouldNotify;
		}

		/// <summary>
		/// When called, notifies all observers that the host application is being shutdown.
		/// </summary>
		public static void NotifyShutdown()
		{
			Messenger.Default.Send(new NotificationMessage(NotifyShutdownMessage));
		}

		#endregion Public Methods

	}
}
