using DorneBex.DataSync;

namespace ELBELIA.Alta;

/// <summary>
/// The program's usage events.
/// </summary>
public interface IMelbevoAnalytics : IAnalytics
{
}
