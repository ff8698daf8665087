// Stands in for the maker's analytics service client (DorneBex.DataSync): a plain stand-in, events go to the log instead of a service.
using Microsoft.Extensions.Logging;

namespace DorneBex.DataSync;

public class LoggingAnalytics(ILogger<LoggingAnalytics> logger) : IAnalytics
{
    public void TrackEvent(string eventName, IDictionary<string, string>? properties = null)
    {
        logger.LogDebug("Analytics event {EventName} {Properties}", eventName, properties is null ? string.Empty : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")));
    }
}
