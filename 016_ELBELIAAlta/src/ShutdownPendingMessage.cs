namespace ELBELIA.Alta;

/// <summary>
/// Sent before the application closes; a handler that sets Cancel keeps it open.
/// </summary>
public sealed class ShutdownPendingMessage : AsyncEventArgs
{
    public bool Cancel { get; set; }
}
