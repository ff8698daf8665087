// Stands in for DorneBex.Licensing.PollyRetryPolicyOptions (the maker's licensing library): retry settings for licence token requests.
namespace DorneBex.Licensing;

public class PollyRetryPolicyOptions
{
    public int DurationOfBreakInSeconds { get; set; }

    public int ExceptionsAllowedBeforeBreaking { get; set; }

    public int NumberOfRetries { get; set; }

    public int RetryIntervalInMilliseconds { get; set; }
}
