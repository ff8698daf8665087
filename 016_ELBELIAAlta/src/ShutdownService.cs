namespace ELBELIA.Alta
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// The shutdown service.
    /// </summary>
    public static class ShutdownService
    {
        /// <summary>
        /// Check the state of Melbevo to determine if it can shutdown without notifying the user.
        /// </summary>
        /// <returns>
        /// True if Melbevo can shutdown without notifying the user.
        /// </returns>
        public static bool CanShutdownWithoutNotify()
        {
            // Starts as "no confirmation needed". With no registered recipients, the method
            // returns true.
            var shouldNotify = false;

            // Each recipient of "ConfirmShutdown" may call the callback. The results are
            // OR-combined, so a single true reply from any screen requires confirmation.
            Messenger.Default.Send<NotificationMessageAction<bool>>(
                new NotificationMessageAction<bool>(
                    "ConfirmShutdown",
                    notify => shouldNotify |= notify));

            // Read only after Send returns, which assumes recipients answer synchronously during
            // Send.
            return !shouldNotify;
        }

        /// <summary>
        /// Tell Melbevo to show the Shutdown Confirmation
        /// </summary>
        public static void NotifyShutdown()
        {
            // Broadcast only. Whatever shows the confirmation must be registered for
            // "NotifyShutdown".
            Messenger.Default.Send(new NotificationMessage("NotifyShutdown"));
        }
    }
}
