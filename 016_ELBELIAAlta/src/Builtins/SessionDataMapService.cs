/*
 * Map management service that offers an export including session data. It applies only when the
 * user selected the SessionId attribute and the map's stored traits include SessionId.
 * CreateExporter hands the work to a SessionDataStreamingExporter. The delete, copy and button
 * hooks and Dispose do nothing.
 */
using CommunityToolkit.Mvvm.Input;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using ELBELIA.Alta.Builtins.Export;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Maps;
using DorneBex.Mvvm;
using DorneBex.Wpf.ViewModels;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Builtins;

public class SessionDataMapService : IPrioritizedMapManagementService
{
	public int Priority => 100;

	public async Task<bool> CanExport(
		IMapStorageAccess mapStorageAccess,
		IReadOnlyList<SpatialAttribute> exportAttributes,
		string? exportFilepath,
		bool includeAdvancedData)
	{
		// Both checks match the exact name "SessionId". The trait query runs even when the user
		// did not pick that attribute.
		bool userWantsSessionId = exportAttributes.Any(a => a.Name == "SessionId");
		bool datasetHasSessionId = (await mapStorageAccess.Storage.GetAllTraits())
			.Any(t => t.Name == "SessionId");

		// this export can be done when the map includes the session id trait and the user wants to include session data in their export
		return userWantsSessionId && datasetHasSessionId;
	}

	public IMapExporter CreateExporter(IMapStorageAccess mapStorageAccess, SubMapIdentifier subMapIdentifier,
		IList<SpatialAttribute> exportAttributes,
		ILoggerFactory loggerFactory, bool includeCycleData = false)
	{
		// includeCycleData is passed through unchanged to the streaming exporter.
		return new SessionDataStreamingExporter(mapStorageAccess, subMapIdentifier, exportAttributes, loggerFactory,
			includeCycleData);
	}

	public Task OnDeleteMap(MapInfoViewModel selectedMap, ref bool preventDelete)
	{
		return Task.CompletedTask;
	}

	public Task OnMapCopy(MapInfo copiedMapInfo, IGeoMapStorage copiedMapStorage, IGeoMapStorage originalMapStorage)
	{
		return Task.CompletedTask;
	}

	public Task<IReadOnlyList<IconButtonViewModel>> GetButtons(MapProjectContext mapProjectContext)
	{
		// An empty list, so this service adds no buttons to the map view.
		return Task.FromResult((IReadOnlyList<IconButtonViewModel>)Array.Empty<IconButtonViewModel>());
	}

	public void Dispose()
	{
	}
}
