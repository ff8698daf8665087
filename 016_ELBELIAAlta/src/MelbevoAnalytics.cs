using DorneBex.Core;

namespace ELBELIA.Alta;

/// <summary>
/// The program sends no usage events: nothing is tracked.
/// </summary>
[Injectable<IMelbevoAnalytics>(InjectAs.Singleton)]
public sealed class MelbevoAnalytics : IMelbevoAnalytics
{
    public void TrackEvent(string eventName, IDictionary<string, string>? properties = null)
    {
    }
}
