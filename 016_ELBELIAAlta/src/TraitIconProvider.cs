using System.Globalization;
using System.Windows.Media;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf.Converters;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta;
/// <summary>
/// Converts a trait name to an <see cref="AppIcon"/>
/// </summary>
[Injectable(InjectAs.Singleton)]
public class TraitIconProvider : ITraitVisualRegistry, IDisposable
{
    public   ColorPalette?     Palette { get; private set; }
    private readonly DynamicIconConverter _iconConverter;
    private readonly ILogger                _logger;

    private readonly IMapProjectManager _mapProjectManager;

    private Template? _template;

    public static TraitIconProvider? Instance { get; private set; } = null;


    public TraitIconProvider(IMapProjectManager mapProjectManager, ILogger<TraitIconProvider> logger)
    {
        // Static event, so the handler keeps this instance alive until Dispose detaches it.
        CustomTraitColorsSettingsViewModel.ColorPaletteChanged += OnColorPaletteChanged;

        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _logger            = logger            ?? throw new ArgumentNullException(nameof(logger));

        _iconConverter = new DynamicIconConverter();
        // The maps are static and shared, so defaults are registered only by the first instance; a
        // later instance still replaces Instance below.
        if (Instance is not null)
        {
            _logger.LogWarning("Multiple TraitColorProviders exist");
        }
        else
        {
            RegisterTraitIcon("Weight", AppIcon.Weight);
            RegisterTraitIcon("HopperWeight", AppIcon.Weight);
            RegisterTraitIcon("SubSampleWeight", AppIcon.Weight);
            RegisterTraitIcon("Moisture", AppIcon.Moisture);
            RegisterTraitIcon("TestWeight", AppIcon.TestWeight);
            RegisterTraitIcon("__QuickNote", AppIcon.QuickNote);
            RegisterTraitIcon("QuickNote", AppIcon.QuickNote);
            // Default colours go into the static map, which GetTraitColor checks before the
            // template or palette, so these names never take a palette colour.
            RegisterTraitColor("Weight", MelbevoMaterialTheme.WeightBrush.Color);
            RegisterTraitColor("HopperWeight", MelbevoMaterialTheme.WeightBrush.Color);
            RegisterTraitColor("SubSampleWeight", MelbevoMaterialTheme.WeightBrush.Color);
            RegisterTraitColor("Moisture", MelbevoMaterialTheme.MoistureBrush.Color);
            RegisterTraitColor("TestWeight", MelbevoMaterialTheme.TestWeightBrush.Color);
            RegisterTraitColor("Current Traits", MelbevoMaterialTheme.CurrentTraitsBrush.Color);
            RegisterTraitColor("__QuickNote", MelbevoMaterialTheme.QuickNoteBrush.Color);
            RegisterTraitColor("QuickNote", MelbevoMaterialTheme.QuickNoteBrush.Color);
        }

        Instance = this;
    }

    public void Dispose()
    {
        CustomTraitColorsSettingsViewModel.ColorPaletteChanged -= OnColorPaletteChanged;
    }

    /// <summary>
    /// Create an <see cref="AppIcon"/> with a configured brush.
    /// </summary>
    /// <param name="name">Name of the component, trait, data source, etc.</param>
    public object CreateIcon(string name)
    {
        object? icon = null;
        if (NameToIcon.TryGetValue(name, out var appIcon))
        {
            icon = appIcon;
        }

        // The brush is fetched before any icon lookup so an IconRequested handler receives it and
        // may replace it.
        Brush brush = GetTraitBrush(name);

        if (icon is not null)
        {
            return _iconConverter.Convert(icon, null, brush, CultureInfo.CurrentCulture) ?? AppIcon.MaterialGear;
        }

        // Without a loaded template no handler is asked and the gear icon is used.
        if (_template is not null)
        {
            // Otherwise create a handler event args object
            CreateIconEventArgs args = new CreateIconEventArgs(name, _template.Name) {Brush = brush};

            // Raise the event
            RaiseIconRequested(args);

            // Check if the event was handled
            if (!args.Handled)
            {
                _logger.LogDebug("No custom icon for trait {Trait}", name);
                icon = AppIcon.MaterialGear;
            }
            else
            {
                // Use if present
                icon  = args.Icon;
                // A handled event may leave Icon null; the converter result then falls back to the
                // gear icon.
                brush = args.Brush;
            }
        }
        else
        {
            icon = AppIcon.MaterialGear;
        }

        // Do the conversion and return the final result
        return _iconConverter.Convert(icon, null, brush, CultureInfo.CurrentCulture) ?? AppIcon.MaterialGear;
    }

    public Color GetTraitColor(Trait trait)
    {
        return GetTraitColor(trait.Name);
    }

    public event EventHandler<CreateIconEventArgs>? IconRequested;

    public void RegisterTraitColor(string traitName, Color color)
    {
        // A later registration overwrites the colour; GetTraitBrush then replaces a brush already
        // cached for that name in DatasourceToBrush.
        if (DatasourceToColor.TryAdd(traitName, color)) return;

        _logger.LogInformation("Updating trait {TraitName} from color {OldColor} to {NewColor}",
                               traitName, DatasourceToColor[traitName], color);
        DatasourceToColor[traitName] = color;
    }

    public void RegisterTraitIcon(string traitName, AppIcon icon)
    {
        if (NameToIcon.TryAdd(traitName, icon)) return;

        _logger.LogWarning("Overriding the icon {TraitIcon} with {Icon} for trait {Trait}", NameToIcon[traitName],
                           icon, traitName);
        NameToIcon[traitName] = icon;
    }

    /// <summary>
    /// The template is stored before the palette loads, so lookups in between use the new template
    /// with the previous palette.
    /// </summary>
    internal async Task UpdateTemplate(Template template)
    {
        _template = template;
        await LoadPalette().ConfigureAwait(false);
    }

    private async Task LoadPalette()
    {
        // With no map loaded there is no stored setting, so the default palette is used.
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            Palette = ColorPalette.Default;
            return;
        }

        var isLoadingSettings = await _mapProjectManager.MapAccess.CachedStorage
                                             .HasSetting(ReservedSettings.TraitColorPalette)
                                             .ConfigureAwait(false);

        if (isLoadingSettings)
        {
            var colorPalette = await _mapProjectManager.MapAccess.Storage
                                            .GetSetting(ReservedSettings.TraitColorPalette, ColorPalette.FromString)
                                            .ConfigureAwait(false);
            // A missing or unparsable stored palette falls back to the default rather than leaving
            // Palette null.
            Palette = colorPalette ?? ColorPalette.Default;
        }
        else
        {
            Palette = ColorPalette.Default;
        }
    }

    /// <summary>
    /// Static, so colours, brushes and icons are shared by every instance and persist across
    /// templates.
    /// </summary>
    private static readonly Dictionary<string, Color>            DatasourceToColor = new ();
    private static readonly Dictionary<string, SolidColorBrush>  DatasourceToBrush = new ();
    private static readonly Dictionary<string, AppIcon>      NameToIcon        = new ();

    private SolidColorBrush GetTraitBrush(string traitName)
    {
        // A cached brush is replaced once the name's colour changes, e.g. after the template or
        // palette loads or the colour is registered again.
        var color = GetTraitColor(traitName);
        if (DatasourceToBrush.TryGetValue(traitName, out var cached) && cached.Color != color)
        {
            DatasourceToBrush.Remove(traitName);
        }

        return DatasourceToBrush.GetOrAdd(traitName, () =>
                                                     {
                                                         var brush = new SolidColorBrush(color);
                                                         // Frozen so the shared brush can be used from any
                                                         // thread and by many icons.
                                                         brush.Freeze();
                                                         return brush;
                                                     });
    }

    public Color GetCustomTraitColor(int traitIndex)
    {
        // Before the first palette load Palette is null, so every custom trait is grey.
        if (Palette is null || traitIndex < 0)
        {
            return Colors.DimGray;
        }

        return Palette[traitIndex];
    }

    public Color GetTraitColor(string traitName)
    {
        try
        {
            // Find if this trait name exists in our map
            if (DatasourceToColor.TryGetValue(traitName, out var traitColor))
            {
                return traitColor;
            }

            // Otherwise check if storage is loaded

            // The database wasn't loaded, so don't know but return a default value
            if (_mapProjectManager.MapAccess.IsLoaded is false)
            {
                _logger.LogInformation("Storage was not loaded so could not use template to determine trait color");
                return MelbevoMaterialTheme.CustomTraitBrush.Color;
            }

            // Otherwise get the loaded template
            // Storage was loaded so check from the store template

            // We didn't have a value but the storage item was unloaded - unexpected
            if (_template == null)
            {
                _logger.LogWarning("Failed to find a template to determine trait color");
                return Colors.DimGray;
            }

            // The template had a datasource entry,
            // So just return an unknown color as we didn't parse
            // the default colors at the start for some reason
            if (_template.DataSourcesAndDependencies.Keys.Any(k => k.Name == traitName))
            {
                return GetDatasourceColor(traitName);
            }

            // A name with an index suffix is reduced to its base datasource name, which is then
            // matched against the template again.
            var (ds, dsIndex) = traitName.DeconstructTraitName();
            if (dsIndex.HasValue)
            {
                traitName = ds;

                // If we now have a datasource entry, return its color
                if (_template.DataSourcesAndDependencies.Keys.Any(k => k.Name == traitName))
                {
                    return GetDatasourceColor(traitName);
                }
            }

            // Check if it's a custom trait
            for (var i = 0; i < _template.CustomTraits.Count; i++)
            {
                if (_template.CustomTraits[i].Name.Equals(traitName))
                {
                    return GetCustomTraitColor(i);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get trait color for trait {TraitName}", traitName);
        }

        return Colors.DimGray;
    }

    protected virtual void RaiseIconRequested(CreateIconEventArgs e) => IconRequested?.Invoke(this, e);

    private Color GetDatasourceColor(string traitName) =>
        DatasourceToColor.TryGetValue(traitName, out var color) ? color : Colors.IndianRed;

    /// <summary>
    /// async void because event handlers return void; the event args carry completion and
    /// exceptions.
    /// </summary>
    private async void OnColorPaletteChanged(object? sender, EventArgs e)
    {
        // The settings raise a plain event; an asynchronous raiser still gets the reload handed over.
        if (e is AsyncEventArgs asyncEventArgs)
        {
            await asyncEventArgs.HandleAsync(async () => { await LoadPalette().ConfigureAwait(false); }).ConfigureAwait(false);
            return;
        }

        await LoadPalette().ConfigureAwait(false);
    }
}
