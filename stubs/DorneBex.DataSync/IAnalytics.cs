// Stands in for DorneBex.DataSync.IAnalytics (the maker's data sync library): usage events sent to the maker's analytics service.
namespace DorneBex.DataSync;

public interface IAnalytics
{
    void TrackEvent(string eventName, IDictionary<string, string>? properties = null);
}
