/*
 * Reacts to note-taking editor changes by sending the current observation to the enabled
 * observation wedges. When the new editor is non-null and a map is loaded, it works out the data
 * position of the editor's plot and reads that trait's stored plot value. Position, trait and
 * value then go to each enabled wedge in turn, stopping after the first one that returns
 * ModifyInputSource. It listens on the wrapper exposed by NoteTakingNavigatorManager, so editor
 * changes keep arriving across navigator activations.
 */
using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;

namespace ELBELIA.Alta.Managers;

[Injectable(InjectAs.Singleton)]
public sealed class ObservationWedgeServiceManager : IDisposable
{
    private readonly IdentifierManager _identifierManager;
    private readonly NavigatorManager _navigatorManager;
    private readonly NoteTakingNavigatorManager _noteTakingNavigatorManager;
    private readonly MapProjectManager _mapProjectManager;
    private readonly IDevicePluginProviderFacade<IObservationWedge> _wedgeFacade;

    public ObservationWedgeServiceManager(
        NoteTakingNavigatorManager noteTakingNavigatorManager,
        MapProjectManager mapProjectManager,
        NavigatorManager navigatorManager,
        IdentifierManager _identifierManager,
        IDevicePluginProviderFacade<IObservationWedge> wedgeFacade)
    {
        _noteTakingNavigatorManager = noteTakingNavigatorManager
            ?? throw new ArgumentNullException(nameof(noteTakingNavigatorManager));

        _mapProjectManager = mapProjectManager
            ?? throw new ArgumentNullException(nameof(mapProjectManager));

        _navigatorManager = navigatorManager
            ?? throw new ArgumentNullException(nameof(navigatorManager));

        this._identifierManager = _identifierManager
            ?? throw new ArgumentNullException(nameof(_identifierManager));

        _wedgeFacade = wedgeFacade
            ?? throw new ArgumentNullException(nameof(wedgeFacade));

        // Attached to the wrapper rather than to any inner navigator, so this one subscription
        // covers every navigator loaded later.
        noteTakingNavigatorManager.NoteTakingNavigator.CurrentEditorChanged +=
            WhenCurrentNoteEditorChanges;
    }

    public void Dispose()
    {
        _noteTakingNavigatorManager.NoteTakingNavigator.CurrentEditorChanged -=
            WhenCurrentNoteEditorChanges;
    }

    private async void WhenCurrentNoteEditorChanges(object? sender,
        CurrentEditorChangedEventArgs e)
    {
        if (e.Current == null)
        {
            return;
        }

        // Checked before HandleAsync so that no work is started while no map is loaded.
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            return;
        }

        // The plot is captured when the event arrives, so the position is computed for that
        // editor's plot even if the work inside HandleAsync runs later.
        var currentPlot = e.Current.ViewModel.Plot;

        await e.HandleAsync(async () =>
        {
            // Checked again inside the handled work; the earlier check only decides whether to
            // start it.
            if (!_mapProjectManager.MapAccess.IsLoaded)
            {
                return;
            }

            // The map and project may have changed in the last event,
            // so we will recreate the data position.
            var dataPosition = await DataPositionHelper
                .GetDataPosition(
                    currentPlot.Range,
                    currentPlot.Row,
                    _mapProjectManager.MapAccess,
                    _identifierManager,
                    _navigatorManager.Navigator);

            var data = await _mapProjectManager.MapAccess.CachedStorage.GetPlotData(e.Current.ViewModel.TraitDataKey);
            // value stays null when no data is stored for the trait key, and that null is still
            // passed to the wedges.
            object? value = data?.Value;

            // Wedges are called in EnabledInterfaces order. For example, with three enabled wedges
            // where the second returns ModifyInputSource, the third is never called.
            foreach (var wedge in _wedgeFacade.EnabledInterfaces)
            {
                var result
                    = wedge.WedgeData(dataPosition, e.Current.ViewModel.Trait, value);

                if (result.Action == WedgeAction.ModifyInputSource)
                {
                    break;
                }
            }
        });
    }
}
