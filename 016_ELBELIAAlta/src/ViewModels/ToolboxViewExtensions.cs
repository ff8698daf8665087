/*
 * Toolbox navigation requests go out through the messenger as one message type carrying the target
 * view, and both helpers await the sent message.
 */
using CommunityToolkit.Mvvm.Messaging;
using DorneBex.Mvvm.Notification;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels;

public class ToolboxNavigationMessage(ToolboxView view) : AsyncMessage
{
    public ToolboxView View { get; } = view;
}

public static class ToolboxViewExtensions
{
    public static async Task CloseToolbox(this IMessenger messenger)
    {
        // Closing reuses the navigation message with CloseCurrent as its target.
        await messenger.Send(new ToolboxNavigationMessage(ToolboxView.CloseCurrent));
    }
    
    public static async Task NavigateTo(this IMessenger messenger, ToolboxView view)
    {
        await messenger.Send(new ToolboxNavigationMessage(view));
    }
}
