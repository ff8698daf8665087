/*
 * Raises MessageReceived to pass window messages on to subscribers.
 */
using System;

namespace ELBELIA.Alta
{
    public interface IWindowMessageHandler
    {
        event EventHandler<WindowsMessageReceivedEventArgs> MessageReceived;
    }
}
