/*
 * Builds the legend for the identifier filter map. It has a single green "matching plot" entry,
 * the same green the filter provider uses for the border of matching plots. CreateScreenMessage
 * wraps this view model in the routing message that shows it.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Spatial;

/// <summary>
///     View-model for identifier filter spatial legend.
/// </summary>
public sealed class IdentifierFilterLegendViewModel : SpatialLegendViewModel<IdentifierFilterSpatialLegendMessage>
{
    private readonly IAsyncDispatcher _dispatcher;

    public IdentifierFilterLegendViewModel(MapProjectContext mapContext,
                                           IAsyncDispatcher dispatcher)
        : base(mapContext)
    {
        // The dispatcher is stored before CreateLegend runs below, because every legend element is
        // built with it.
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

        CreateLegend();
    }

    /// <inheritdoc />
    public override void CreateLegend()
    {
        // The list holds exactly one element, so the legend never shows an entry for plots that do
        // not match.
        LegendElements = new ReadOnlyCollection<LegendElement>(
                                                               [
                                                                new LegendElement(Colors.Green,
                                                                    Properties.Resource
                                                                        .IdentifierFilterLegend_CreateLegend_Matching_plot,
                                                                    _dispatcher)
                                                               ]);
    }

    /// <inheritdoc />
    public override IScreenChangeMessage CreateScreenMessage()
    {
        return new IdentifierFilterSpatialLegendMessage(this);
    }
}
