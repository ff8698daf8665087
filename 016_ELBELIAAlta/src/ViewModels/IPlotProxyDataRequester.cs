#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;


namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// The proxy is passed back so the requester can deliver data to the right plot proxy; repetitiveId
/// picks one repetition of a trait.
/// </summary>
public interface IPlotProxyDataRequester
{
    /// <summary>Requests trait data for the proxy.</summary>
    /// <param name="proxy">The proxy to use when requesting the data.</param>
    /// <param name="traitName">The trait name.</param>
    /// <param name="repetitiveId">The trait repetition ID.</param>
    void RequestTraitData(PlotDataProxy proxy, string traitName, RepetitiveId repetitiveId);

    /// <summary>Requests identifier data for the proxy.</summary>
    /// <param name="proxy">The proxy to use when requesting the data.</param>
    /// <param name="identifierName">The identifier name.</param>
    void RequestIdentifierData(PlotDataProxy proxy, string identifierName);
}
