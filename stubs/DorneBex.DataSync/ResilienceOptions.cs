// Stands in for DorneBex.DataSync.ResilienceOptions (the maker's data sync library): retry settings of a backend request.
namespace DorneBex.DataSync;

public class ResilienceOptions
{
    public int DurationOfBreakInSeconds { get; set; }

    public int ExceptionsAllowedBeforeBreaking { get; set; }

    public int NumberOfRetries { get; set; }

    public int RetryIntervalInMilliseconds { get; set; }
}
