using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta.Messaging
{
    /// <summary>
    /// Sent before the main window steps back one screen; a recipient that must keep its screen
    /// answers with the "StopNavigation" notification, and the sender awaits the recipients' work.
    /// </summary>
    public sealed class NavigatingBackMessage : AsyncMessage
    {
    }
}
