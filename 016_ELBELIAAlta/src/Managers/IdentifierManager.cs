/*
 * Holds the active map's selection of up to three identifiers, plus visibility flags for the
 * second and third, in a private IdentifierContextData. That context is rebuilt from the map's
 * cached storage when Load is called and each time the map project manager raises
 * ActiveMapChanged. Each Change method needs MapAccess and a loaded context. It updates the
 * context, saves the choice as a reserved setting in map storage, and then raises
 * SelectedIdChanged. The GetIdNValue methods read a plot's value for the selected identifier
 * through the map's data extractor.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ELBELIA.Alta.Managers;

[Injectable(InjectAs.Singleton)]
[Injectable<IIdentifierContext>(InjectAs.ForwardSingleton)]
public sealed class IdentifierManager : IDisposable, IIdentifierContext
{
    private readonly IMapProjectManager _mapProjectManager;
    /// <summary>
    /// Stays null until Load or the first ActiveMapChanged runs. Until then the Id properties
    /// return null, the visibility flags return false, and every Change method throws.
    /// </summary>
    private IdentifierContextData _context;

    public IdentifierManager(IMapProjectManager mapProjectManager)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));

        // Dispose removes this subscription. Without it, the map project manager's event keeps
        // this instance reachable.
        mapProjectManager.ActiveMapChanged += WhenActiveMapChanges;
    }

    public void Dispose()
    {
        _mapProjectManager.ActiveMapChanged -= WhenActiveMapChanges;
    }

    public event EventHandler<AsyncEventArgs> SelectedIdChanged;

    public Identifier Id1 => _context?.Id1;

    public Identifier Id2 => _context?.Id2;

    public bool Id2Visible => _context?.Id2Visible ?? false;

    public Identifier Id3 => _context?.Id3;

    public bool Id3Visible => _context?.Id3Visible ?? false;

    public async Task ChangeId1(string identifierName)
    {
        ThrowIfStorageNotAvailable();

        if (_context is null)
            throw new InvalidOperationException($"There isn't a identifier context loaded");

        // A null or empty name resolves to null, which clears the selection while the name is
        // still saved as the setting.
        var id1 = await GetIdentifier(_mapProjectManager, identifierName).ConfigureAwait(false);
        
        _context.Id1 = id1;
        
        await _mapProjectManager.MapAccess.Storage.SaveSetting(ReservedSettings.ID1, identifierName).ConfigureAwait(false);
        
        await RaiseSelectedIdChanged().ConfigureAwait(false);
    }

    public async Task ChangeId2(string identifierName)
    {
        ThrowIfStorageNotAvailable();

        if (_context is null)
            throw new InvalidOperationException($"There isn't a identifier context loaded");

        var id2 = await GetIdentifier(_mapProjectManager, identifierName).ConfigureAwait(false);

        _context.Id2 = id2;

        await _mapProjectManager.MapAccess.Storage.SaveSetting(ReservedSettings.ID2, identifierName).ConfigureAwait(false);
        
        await RaiseSelectedIdChanged().ConfigureAwait(false);
    }

    public async Task ChangeId2Visibility(bool visible)
    {
        ThrowIfStorageNotAvailable();

        if (_context is null)
            throw new InvalidOperationException($"There isn't a identifier context loaded");

        await _mapProjectManager.MapAccess.Storage.SaveSetting(ReservedSettings.ID2Visible, Convert.ToString(visible, CultureInfo.InvariantCulture)).ConfigureAwait(false);

        _context.Id2Visible = visible;

        await RaiseSelectedIdChanged().ConfigureAwait(false);
    }
    
    public async Task ChangeId3(string identifierName)
    {
        ThrowIfStorageNotAvailable();

        if (_context is null)
            throw new InvalidOperationException($"There isn't a identifier context loaded");

        var id3 = await GetIdentifier(_mapProjectManager, identifierName).ConfigureAwait(false);

        _context.Id3 = id3;

        await _mapProjectManager.MapAccess.Storage.SaveSetting(ReservedSettings.ID3, identifierName).ConfigureAwait(false);

        await RaiseSelectedIdChanged().ConfigureAwait(false);
    }

    public async Task ChangeId3Visibility(bool visible)
    {
        ThrowIfStorageNotAvailable();

        if (_context is null)
            throw new InvalidOperationException($"There isn't a identifier context loaded");

        await _mapProjectManager.MapAccess.Storage.SaveSetting(ReservedSettings.ID3Visible, Convert.ToString(visible, CultureInfo.InvariantCulture)).ConfigureAwait(false);

        _context.Id3Visible = visible;

        await RaiseSelectedIdChanged().ConfigureAwait(false);
    }

    public Task<string> GetId1Value(PlotKey plotKey)
    {
        // With nothing selected, returns an already completed empty string without touching
        // storage. A null plotKey therefore throws only when an identifier is selected.
        return Id1 is { } id1 ? GetIdValue(id1, plotKey) : Task.FromResult(string.Empty);
    }

    public Task<string> GetId2Value(PlotKey plotKey)
    {
        return Id2 is { } id2 ? GetIdValue(id2, plotKey) : Task.FromResult(string.Empty);
    }

    public Task<string> GetId3Value(PlotKey plotKey)
    {
        return Id3 is { } id3 ? GetIdValue(id3, plotKey) : Task.FromResult(string.Empty);
    }

    public async Task Load()
    {
        await ResetContext().ConfigureAwait(false);
    }

    private static async Task<IdentifierContextData> GetContext(IMapProjectManager mapProjectManager)
    {
        var context = new IdentifierContextData();

        // With no map loaded, all selections are cleared and both flags are false, without reading
        // storage.
        if (!mapProjectManager.MapAccess.IsLoaded)
        {
            context.Id1 = null;
            context.Id2 = null;
            context.Id3 = null;

            context.Id2Visible = false;
            context.Id3Visible = false;
        }
        else
        {
            var identifiers = await mapProjectManager.MapAccess.CachedStorage.GetAllIdentifiers().ConfigureAwait(false);

            // OrderByDescending on a bool puts true first and is stable, so "RangeRow" moves to
            // the front and the rest keep storage order. For example, [A, RangeRow, B] becomes
            // [RangeRow, A, B].
            var availableIdentifiers = identifiers.OrderByDescending(identifier => identifier.Name.Equals("RangeRow")).ToList();
            
            if (availableIdentifiers.Count == 0)
            {
                context.Id1 = null;
                context.Id2 = null;
                context.Id3 = null;
            }
            else
            {
                // Each saved setting holds an identifier name and is converted through
                // GetIdentifier. An empty name yields null, which makes the fallback below apply.
                var id1 = await mapProjectManager.MapAccess.CachedStorage.GetSetting(ReservedSettings.ID1, s => GetIdentifier(mapProjectManager, s)).ConfigureAwait(false);
                var id2 = await mapProjectManager.MapAccess.CachedStorage.GetSetting(ReservedSettings.ID2, s => GetIdentifier(mapProjectManager, s)).ConfigureAwait(false);
                var id3 = await mapProjectManager.MapAccess.CachedStorage.GetSetting(ReservedSettings.ID3, s => GetIdentifier(mapProjectManager, s)).ConfigureAwait(false);

                // Each unset selection falls back to the identifier at its own position. For
                // example, with [RangeRow, A] and no saved settings, Id1 is RangeRow, Id2 is A,
                // and Id3 stays null because the list has fewer than three entries.
                if (id1 is null && availableIdentifiers.Count >= 1)
                    id1 = availableIdentifiers[0];

                if (id2 is null && availableIdentifiers.Count >= 2)
                    id2 = availableIdentifiers[1];

                if (id3 is null && availableIdentifiers.Count >= 3)
                    id3 = availableIdentifiers[2];

                context.Id1 = id1;
                context.Id2 = id2;
                context.Id3 = id3;
            }

            // Blank text reads as false. Other text must parse with Convert.ToBoolean, which
            // accepts the "True"/"False" that the Change methods write with the invariant culture
            // and throws a FormatException on anything else. These flags are read even when the
            // map has no identifiers.
            context.Id2Visible = await mapProjectManager.MapAccess.CachedStorage.GetSetting(ReservedSettings.ID2Visible, s => !string.IsNullOrWhiteSpace(s) && Convert.ToBoolean(s)).ConfigureAwait(false);
            context.Id3Visible = await mapProjectManager.MapAccess.CachedStorage.GetSetting(ReservedSettings.ID3Visible, s => !string.IsNullOrWhiteSpace(s) && Convert.ToBoolean(s)).ConfigureAwait(false);
        }

        return context;
    }

    private static async Task<Identifier> GetIdentifier(IMapProjectManager mapProjectManager, string identifierName)
    {
        if (string.IsNullOrEmpty(identifierName))
            return null;

        var id = await mapProjectManager.MapAccess.CachedStorage.GetIdentifier(identifierName).ConfigureAwait(false);

        return id;
    }

    private async Task<string> GetIdValue(Identifier identifier, PlotKey plotKey)
    {
        if (plotKey is null)
            throw new ArgumentNullException(nameof(plotKey));

        // Returns an empty string rather than failing when no map access exists.
        if (_mapProjectManager.MapAccess is null || identifier is null)
            return string.Empty;

        var dataKey = new IdentifierDataKey(identifier.Name, plotKey);

        var idValue = await _mapProjectManager.MapAccess.DataExtractor.GetIdentifierValue(dataKey).ConfigureAwait(false);

        return idValue;
    }

    private async ValueTask RaiseSelectedIdChanged()
    {
        await SelectedIdChanged.InvokeAsync(this).ConfigureAwait(false);
    }

    private async Task ResetContext()
    {
        // The new context is built fully before it replaces the field, so readers see either the
        // old context or the complete new one.
        var context = await GetContext(_mapProjectManager).ConfigureAwait(false);

        _context = context;
    }

    private void ThrowIfStorageNotAvailable()
    {
        // Checks only that MapAccess exists, not that the map is loaded.
        if (_mapProjectManager.MapAccess is null)
            throw new InvalidOperationException(Resource.TheIdentifierConfigurationCanNotBeChangedWhenAMapIsNotLoaded);
    }

    /// <summary>
    /// Event handlers must return void, so this is async void. The work runs inside e.HandleAsync,
    /// and SelectedIdChanged is raised only after the context has been rebuilt.
    /// </summary>
    private async void WhenActiveMapChanges(object sender, AsyncEventArgs e)
    {
        await e.HandleAsync(async () =>
        {
            await ResetContext().ConfigureAwait(false);

            await RaiseSelectedIdChanged().ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// ResetContext replaces this holder as a whole, while the Change methods mutate its properties
    /// in place.
    /// </summary>
    private class IdentifierContextData
    {
        public Identifier Id1 { get; set; }

        public Identifier Id2 { get; set; }

        public bool Id2Visible { get; set; }

        public Identifier Id3 { get; set; }

        public bool Id3Visible { get; set; }
    }

}
