/*
 * OnAppearing fills the form from the message's source map, giving it a name with the copy suffix.
 * The Copy command checks the trimmed name against all existing maps before any work starts.
 * CopyMap opens the source project, renames its map info and asks the project manager to create a
 * new map; CopyMapContents fills that map through a callback. CopyMapContents runs in one target
 * transaction and walks every range and row, copying plots that have a status and the data of each
 * identifier while it reports progress. A cancellation ends the copy silently, while other
 * failures are logged and shown to the user.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Copies a map under a new name: its map info, sub-maps, identifiers, the plots that were
/// visited and their identifier data.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class CopyMapViewModel : ScreenViewModel<CopyMapMessage>
{
    /// <summary>
    /// The longest name AppendSafeCopy produces, counting the copy suffix.
    /// </summary>
    public const int MaximumMapNameLength = 50;

    private readonly IMapProjectManager _mapProjectManager;

    [ObservableProperty]
    private SystemMapInfo? _sourceMap;

    /// <summary>
    /// Changing the name evaluates CanCopy again, which enables or disables the Copy command.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CopyCommand))]
    private string _newMapName = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    /// <summary>
    /// Holds the duplicate-name message; it is cleared once a copy attempt passes that check.
    /// </summary>
    [ObservableProperty]
    private string _errorMessage = string.Empty;

    public CopyMapViewModel(IMapProjectManager mapProjectManager, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
    }

    /// <summary>
    /// The map made by the last copy.
    /// </summary>
    public MapProjectIdentifier? CopiedMap { get; private set; }

    public override Task OnAppearing(CopyMapMessage message)
    {
        Initialize(message.SourceMap);
        return base.OnAppearing(message);
    }

    public void Initialize(SystemMapInfo sourceMap)
    {
        SourceMap = sourceMap;
        // A new suggested name is set each time, replacing anything typed before.
        NewMapName = AppendSafeCopy(sourceMap.Name);
        Description = sourceMap.Description;
    }

    /// <summary>
    /// The name with the copy suffix, the name shortened so the whole fits the longest map name.
    /// </summary>
    public static string AppendSafeCopy(string mapName)
    {
        // The overflow is the source length plus the format's literal text (the format with its
        // placeholder removed) minus the limit. For example, a format that adds 7 characters and a
        // 48-character name give 48 + 7 − 50 = 5, so the name is cut to 43 characters and the
        // result is 50 long.
        var charRemove = mapName.Length + Resource.AppendCopyFormat.Replace("{0}", string.Empty).Length - MaximumMapNameLength;
        if (charRemove > 0)
        {
            mapName = mapName.Substring(0, mapName.Length - charRemove);
        }

        return string.Format(CultureInfo.CurrentCulture, Resource.AppendCopyFormat, mapName);
    }

    /// <summary>
    /// Names of only whitespace are refused; the name is trimmed only when the copy runs.
    /// </summary>
    private bool CanCopy() => SourceMap is not null && !string.IsNullOrWhiteSpace(NewMapName);

    [RelayCommand(CanExecute = nameof(CanCopy))]
    private async Task Copy()
    {
        var name = NewMapName.Trim();
        // Exact, case-sensitive string equality against the trimmed name, so a name that differs
        // only in letter case counts as new.
        if (await _mapProjectManager.GetAllMaps().AnyAsync(m => m.Name == name).ConfigureAwait(false))
        {
            ErrorMessage = Resource.NewMapViewModel_this_A_map_with_this_name_already_exists;
            return;
        }

        ErrorMessage = string.Empty;
        try
        {
            // CopiedMap is set, and the screen closes, only when the copy succeeds; after a
            // cancellation or an error the screen stays open.
            CopiedMap = await CopyMap(SourceMap!, name, Description).ConfigureAwait(false);
            await Message!.TryHide().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // The cancellation caught above is shown nowhere; any other failure is logged with the
            // source map's name, and its message is shown to the user.
            Logger.LogError(ex, "Failed to copy map {Map}", SourceMap!.Name);
            await UserNotification.ShowError(ex.Message, Resource.MapsScreenViewModel_CopySelectedMap_Copy_Failed).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Creates the copy of <paramref name="sourceMap"/> named <paramref name="name"/>.
    /// </summary>
    public async Task<MapProjectIdentifier> CopyMap(SystemMapInfo sourceMap, string name, string description)
    {
        // The source is opened with no sub-map and stays open until CreateNewMap completes, which
        // the callback that reads source.Storage relies on.
        using var source = await _mapProjectManager.OpenMapProject(sourceMap.ProjectIdentifier, SubMapIdentifier.None).ConfigureAwait(false);
        var mapInfo = await source.Storage.GetMapInfo().ConfigureAwait(false);
        // The source's map info, with its name and description replaced, becomes the new map's
        // info, so its other values, such as the map size, carry over.
        mapInfo.Name = name;
        mapInfo.Description = description;
        return await _mapProjectManager.CreateNewMap(new CreateMapRequest(mapInfo, description, (target, progress) => CopyMapContents(source.Storage, target, progress))).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the sub-maps, identifiers, visited plots and identifier data of
    /// <paramref name="source"/> into <paramref name="target"/>. Range/row labels are not copied.
    /// </summary>
    public static Task CopyMapContents(IGeoMapStorage source, IGeoMapStorage target, IProgressNotifier progressNotifier)
        => target.DoInTransaction(async token =>
        {
            // All writes happen inside one transaction on the target, which is given the progress
            // notifier's token.
            progressNotifier.UpdateStatus(Resource.MapsScreenViewModel_FinishMapCopy_Copying_sub_maps___);
            foreach (var subMap in await source.GetAllSubMapInfo().ConfigureAwait(false))
            {
                await target.SaveSubMapInfo(subMap).ConfigureAwait(false);
            }

            progressNotifier.UpdateStatus(Resource.MapsScreenViewModel_FinishMapCopy_Copying_identifiers___);
            var identifiers = (await source.GetAllIdentifiers().ConfigureAwait(false)).ToList();
            foreach (var identifier in identifiers)
            {
                await target.SaveIdentifier(identifier).ConfigureAwait(false);
            }

            // The reserved range/row identifier is still saved as an identifier, but removing it
            // from this list skips its per-plot data in the loop below.
            identifiers.RemoveAll(i => i.Name == ReservedIdentifiers.RangeRowIdentifier.Name);

            var mapSize = (await source.GetMapInfo().ConfigureAwait(false)).MapSize;
            // For example, 10 ranges and 4 rows give 40 plots, visited range by range with rows 1
            // to 4 inside each.
            var totalPlots = mapSize.RangesDeep * mapSize.RowsWide;
            var plotCount = 0;
            for (var range = 1; range <= mapSize.RangesDeep; range++)
            {
                for (var row = 1; row <= mapSize.RowsWide; row++)
                {
                    // Both the transaction's token and the notifier's token are checked before
                    // each plot, so a cancellation stops the copy between plots.
                    token.ThrowIfCancellationRequested();
                    progressNotifier.CancellationToken.ThrowIfCancellationRequested();
                    var key = new PlotKey(range, row);
                    var plot = await source.GetPlot(key).ConfigureAwait(false);
                    // Only plots whose status is not None are written, and only their position,
                    // sub-position and status; identifier data is copied for every key, even where
                    // no plot was saved.
                    if (plot != null && plot.Status != PlotStatus.None)
                    {
                        await target.SavePlot(new Plot(plot.Position, plot.SubPosition) { Status = plot.Status }).ConfigureAwait(false);
                    }

                    foreach (var identifier in identifiers)
                    {
                        var data = await source.GetIdentifierData(new IdentifierDataKey(identifier.Name, key)).ConfigureAwait(false);
                        if (data != null)
                        {
                            await SaveIdentifierData(target, data).ConfigureAwait(false);
                        }
                    }

                    plotCount++;
                    progressNotifier.UpdateStatus(string.Format(CultureInfo.CurrentCulture, Resource.MapsScreenViewModel_FinishMapCopy_Copying_identifiers______0___1__, plotCount, totalPlots));
                    // For example, after plot 10 of 40 the ratio is 0.25; with a map of no plots
                    // the loops never run, so this division is never reached.
                    progressNotifier.UpdateProgress(Progress.FromRatio(plotCount / (double)totalPlots));
                }
            }
        }, progressNotifier.CancellationToken);

    /// <summary>
    /// Values are converted back to their declared type before saving: Int and Float through
    /// Convert with the current culture, DateTime and String by a cast that throws if the stored
    /// value is of another type. Any other type throws ArgumentOutOfRangeException, which ends the
    /// copy.
    /// </summary>
    private static Task SaveIdentifierData(IGeoMapStorage target, IdentifierData data)
        => data.IdentifierType switch
        {
            DataType.Int => target.SaveIdentifierData(Convert.ToInt32(data.Value, CultureInfo.CurrentCulture), data.IdentifierDataKey),
            DataType.Float => target.SaveIdentifierData(Convert.ToDouble(data.Value, CultureInfo.CurrentCulture), data.IdentifierDataKey),
            DataType.DateTime => target.SaveIdentifierData((DateTime)data.Value, data.IdentifierDataKey),
            DataType.String => target.SaveIdentifierData((string)data.Value, data.IdentifierDataKey),
            _ => throw new ArgumentOutOfRangeException(nameof(data)),
        };
}
