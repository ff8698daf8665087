using System.Collections.Concurrent;
using System.Globalization;
using System.Windows.Media;
using AsyncAwaitBestPractices;
using DorneBex.Core;
using DorneBex.Mvvm;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Class TemplateManager.
/// Implements the <see cref="IDisposable"/>
/// </summary>
/// <seealso cref="IDisposable"/>
[Injectable<ITemplateContext>(InjectAs.ForwardSingleton)]
[Injectable<ITemplateProvider>(InjectAs.ForwardSingleton)]
[Injectable<ITraitProvider>(InjectAs.ForwardSingleton)]
[Injectable<ITraitSelection>(InjectAs.ForwardSingleton)]
[Injectable<ITraitVisualRegistry>(InjectAs.ForwardSingleton)]
[Injectable<IHarvestDisplaySettings>(InjectAs.ForwardSingleton)]
[Injectable<ITemplateLifecycle>(InjectAs.ForwardSingleton)]
[Injectable(InjectAs.Singleton)]
public sealed class TemplateManager : IDisposable, ITemplateContext, ITemplateProvider, ITraitProvider, ITraitSelection, ITraitVisualRegistry, IHarvestDisplaySettings, ITemplateLifecycle
{
    /// <summary>
    /// The empty template name
    /// </summary>
    private const string EmptyTemplateName = "Empty";

    /// <summary>
    /// The maximum description length
    /// </summary>
    private const int MaxDescriptionLength = 200;

    /// <summary>
    /// The fake template
    /// </summary>
    private static readonly Template FakeTemplate = new(EmptyTemplateName);

    /// <summary>
    /// The event manager
    /// </summary>
    private readonly WeakEventManager _eventManager = new();

    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger _logger;
    
    /// <summary>
    /// The map project manager
    /// </summary>
    private readonly IMapProjectManager _mapProjectManager;
    
    /// <summary>
    /// The navigation manager
    /// </summary>
    private readonly INavigatorManager _navigationManager;
    
    /// <summary>
    /// The plugin accessor
    /// </summary>
    private readonly IPluginAccessor _pluginAccessor;
    
    /// <summary>
    /// The adding trait
    /// </summary>
    private static readonly AsyncLocal<string?> AddingTrait = new();
    
    /// <summary>
    /// The saving template
    /// </summary>
    private static readonly AsyncLocal<string?> SavingTemplate = new();
    
    /// <summary>
    /// The map storage
    /// </summary>
    private IMapStorageAccess _currentAccess;
    
    /// <summary>
    /// The trait map
    /// </summary>
    private readonly ConcurrentDictionary<DevicePropertyIdentifier, Trait> _traitMap = new();

    /// <summary>
    /// The selected trait
    /// </summary>
    private Trait? _selectedTrait;

    /// <summary>
    /// The show moisture
    /// </summary>
    private bool _showMoisture;

    /// <summary>
    /// The show test weight
    /// </summary>
    private bool _showTestWeight;

    /// <summary>
    /// The show weight
    /// </summary>
    private bool _showWeight;

    /// <summary>
    /// Initializes a new instance of the <see cref="TemplateManager" /> class.
    /// </summary>
    /// <param name="mapProjectManager">The map project manager.</param>
    /// <param name="navigationManager">The navigation manager.</param>
    /// <param name="pluginAccessor">The plugin accessor.</param>
    /// <param name="traitIconProvider">The trait icon provider.</param>
    /// <param name="logger">The logger.</param>
    /// <exception cref="System.ArgumentNullException">
    /// mapProjectManager
    /// or
    /// navigationManager
    /// or
    /// pluginAccessor
    /// or
    /// logger
    /// or
    /// traitIconProvider
    /// </exception>
    public TemplateManager(
        IMapProjectManager mapProjectManager,
        INavigatorManager navigationManager,
        IPluginAccessor pluginAccessor,
        TraitIconProvider traitIconProvider,
        ILogger<TemplateManager> logger)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _navigationManager = navigationManager ?? throw new ArgumentNullException(nameof(navigationManager));
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        TraitIconProvider = traitIconProvider ?? throw new ArgumentNullException(nameof(traitIconProvider));

        Template = FakeTemplate;

        _mapProjectManager.ActiveMapChanged += WhenActiveMapActiveMapChanges;
        _mapProjectManager.MapAccess.TemplateChanged += WhenTemplateChanged;

        _navigationManager.NavigatorChanged += WhenNavigatorChanges;

        TraitIconProvider.IconRequested += WhenIconRequested;

        // Subscribes to the current map access. Template stays the fake empty template until Load
        // or a change event runs.
        UpdateStorage();
    }

    /// <summary>
    /// Gets the current palette.
    /// </summary>
    /// <value>The current palette.</value>
    public static ColorPalette CurrentPalette => TraitIconProvider.Instance?.Palette ?? new ColorPalette();

    /// <summary>
    /// Gets the trait icon provider.
    /// </summary>
    /// <value>The trait icon provider.</value>
    public TraitIconProvider TraitIconProvider { get; }

    /// <summary>
    /// Gets a value indicating whether [empty template enabled].
    /// </summary>
    /// <value><c>true</c> if [empty template enabled]; otherwise, <c>false</c>.</value>
    private bool IsEmptyTemplateEnabled => Template.Name == EmptyTemplateName;

    /// <inheritdoc />
    public void Dispose()
    {
        // Unsubscribes from MapAccess.TemplateChanged, which the constructor hooked to
        // WhenTemplateChanged, only through _currentAccess's OnTemplateChanged handler.
        if (_currentAccess != null)
        {
            _currentAccess.TemplateChanged -= OnTemplateChanged;
            _currentAccess.TraitSaved -= OnTraitSaved;
            _currentAccess = null;
        }

        _mapProjectManager.ActiveMapChanged -= WhenActiveMapActiveMapChanges;
        _navigationManager.NavigatorChanged -= WhenNavigatorChanges;
        TraitIconProvider.IconRequested -= WhenIconRequested;
    }

    /// <summary>
    /// Occurs when [customize trait].
    /// </summary>
    public event EventHandler<DevicePropertyTraitCustomizationEventArgs>? CustomizeTrait
    {
        add => _eventManager.AddEventHandler(value);
        remove => _eventManager.RemoveEventHandler(value);
    }

    /// <summary>
    /// Occurs when [selected trait changed].
    /// </summary>
    public event EventHandler SelectedTraitChanged
    {
        add => _eventManager.AddEventHandler(value);
        remove => _eventManager.RemoveEventHandler(value);
    }

    /// <summary>
    /// Occurs when [show harvest trait changed].
    /// </summary>
    public event EventHandler ShowHarvestTraitChanged
    {
        add => _eventManager.AddEventHandler(value);
        remove => _eventManager.RemoveEventHandler(value);
    }

    /// <summary>
    /// Occurs when [template changed].
    /// </summary>
    /// <seealso cref="ITemplateProvider" />
    public event EventHandler<TemplateChangedEventArgs>? TemplateChanged
    {
        add => _eventManager.AddEventHandler(value);
        remove => _eventManager.RemoveEventHandler(value);
    }

    /// <summary>
    /// Occurs when [icon requested].
    /// </summary>
    public event EventHandler<CreateIconEventArgs>? IconRequested
    {
        add => _eventManager.AddEventHandler(value);
        remove => _eventManager.RemoveEventHandler(value);
    }

    /// <summary>
    /// Gets the custom traits.
    /// </summary>
    /// <value>The custom traits.</value>
    public IReadOnlyList<Trait> CustomTraits => Template.CustomTraits.AsReadOnly();

    /// <summary>
    /// Gets the harvest traits.
    /// </summary>
    /// <value>The harvest traits.</value>
    public IReadOnlyList<Trait> HarvestTraits => Template.AllTraits.Where(t => t.DataSource == TraitDataSource.Device && !t.Hidden).ToList();

    /// <inheritdoc />
    public ValueTask<Trait> GetTraitForDataSource(IDeviceProperty property)
    {
        return GetTraitForDataSource(property, default);
    }

    /// <inheritdoc />
    public ValueTask<Trait> GetTraitForDependency(IDeviceProperty property)
    {
        return GetTraitForDependency(property, default);
    }

    /// <summary>
    /// Gets or sets the selected trait.
    /// </summary>
    /// <value>The selected trait.</value>
    public Trait? SelectedTrait
    {
        get => _selectedTrait;
        set
        {
            _selectedTrait = value;
            _eventManager.RaiseEvent(this, EventArgs.Empty, nameof(ITraitSelection.SelectedTraitChanged));
        }
    }

    /// <summary>
    /// Gets or sets the show moisture.
    /// </summary>
    /// <value>The show moisture.</value>
    public bool ShowMoisture 
    {
        get => _showMoisture;
        set
        {
            _showMoisture = value;

            NotifyShowHarvestTraitChanged();
        }
    }

    /// <summary>
    /// Gets or sets the show test weight.
    /// </summary>
    /// <value>The show test weight.</value>
    public bool ShowTestWeight 
    {
        get => _showTestWeight;
        set
        {
            _showTestWeight = value;

            NotifyShowHarvestTraitChanged();
        }
    }

    /// <summary>
    /// Gets or sets the show weight.
    /// </summary>
    /// <value>The show weight.</value>
    public bool ShowWeight 
    {
        get => _showWeight;
        set
        {
            _showWeight = value;

            NotifyShowHarvestTraitChanged();
        }
    }

    /// <summary>
    /// Gets the template.
    /// </summary>
    /// <value>The template.</value>
    public Template Template { get; private set; }

    /// <summary>
    /// Determines whether this instance [can move selected trait down].
    /// </summary>
    /// <returns><c>true</c> if this instance [can move selected trait down]; otherwise, <c>false</c>.</returns>
    public bool CanMoveSelectedTraitDown()
    {
        // SelectedTrait may be null. IndexOf then returns -1, so this returns false.
        var idx = Template.CustomTraits.IndexOf(SelectedTrait!);
        if (idx < 0 || idx >= Template.CustomTraits.Count - 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Determines whether this instance [can move selected trait up].
    /// </summary>
    /// <returns><c>true</c> if this instance [can move selected trait up]; otherwise, <c>false</c>.</returns>
    public bool CanMoveSelectedTraitUp()
    {
        var idx = Template.CustomTraits.IndexOf(SelectedTrait!);
        if (idx > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether this instance [can remove selected trait].
    /// </summary>
    /// <returns><c>true</c> if this instance [can remove selected trait]; otherwise, <c>false</c>.</returns>
    public bool CanRemoveSelectedTrait()
    {
        if (SelectedTrait == null)
        {
            return false;
        }

        if (!Template.CustomTraits.Contains(SelectedTrait))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the custom trait at index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns>Trait.</returns>
    public Trait? GetCustomTraitAtIndex(int index)
    {
        if (index < 0)
        {
            return null;
        }

        // Returns null for an index past the end instead of throwing. For example, with a count of
        // 3, index 3 gives null.
        if (Template.CustomTraits is null || Template.CustomTraits.Count < index + 1)
        {
            return null;
        }

        return Template.CustomTraits[index];
    }

    /// <summary>
    /// Gets the color of the trait.
    /// </summary>
    /// <param name="trait">The trait.</param>
    /// <returns>Color.</returns>
    public Color GetTraitColor(Trait? trait)
    {
        if (trait is null)
        {
            return Colors.DimGray;
        }

        // Custom traits are colored by their position, so moving a trait up or down changes its
        // color. All other traits use the provider's color for that trait.
        var customIndex = Template.CustomTraits.IndexOf(trait);

        if (customIndex < 0)
        {
            return TraitIconProvider.GetTraitColor(trait);
        }

        return TraitIconProvider.GetCustomTraitColor(customIndex);
    }

    /// <summary>
    /// Moves the selected trait down.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task MoveSelectedTraitDown()
    {
        if (SelectedTrait is null)
        {
            return;
        }

        var idx = Template.CustomTraits.IndexOf(SelectedTrait);
        // Moves the trait one place down when it is not already last. A trait missing from the
        // list gives -1 and is taken out and put back at index 0. The template is saved and the
        // change raised even when nothing moved.
        if (idx < Template.CustomTraits.Count - 1)
        {
            Template.CustomTraits.Remove(SelectedTrait);
            Template.CustomTraits.Insert(idx + 1, SelectedTrait);
        }

        await SafeSaveTemplate(Template).ConfigureAwait(false);

        await RaiseTemplateChanged(Template).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves the selected trait up.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task MoveSelectedTraitUp()
    {
        if (SelectedTrait is null)
        {
            return;
        }

        var idx = Template.CustomTraits.IndexOf(SelectedTrait);
        // Moves the trait one place up when idx is above 0. The save and the change event still
        // run when nothing moved.
        if (idx > 0)
        {
            Template.CustomTraits.Remove(SelectedTrait);
            Template.CustomTraits.Insert(idx - 1, SelectedTrait);
        }

        await SafeSaveTemplate(Template).ConfigureAwait(false);
        await RaiseTemplateChanged(Template).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes the selected trait.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task RemoveSelectedTrait()
    {
        if (SelectedTrait is null)
        {
            return;
        }

        Template.CustomTraits.Remove(SelectedTrait);

        await SafeSaveTemplate(Template).ConfigureAwait(false);

        await RaiseTemplateChanged(Template).ConfigureAwait(false);
    }

    /// <summary>
    /// Updates the custom traits.
    /// </summary>
    /// <param name="traits">The traits.</param>
    /// <returns>Task.</returns>
    /// <exception cref="System.ArgumentNullException">traits</exception>
    /// <exception cref="System.InvalidOperationException"></exception>
    public async Task UpdateCustomTraits(IReadOnlyList<Trait> traits)
    {
        ArgumentNullException.ThrowIfNull(traits, nameof(traits));

        foreach (var t in traits)
        {
            // Each trait name is checked against the map before the template changes. A differing
            // stored trait throws and stops the loop, but traits saved earlier in the loop stay
            // saved.
            var existingTrait = await _mapProjectManager.MapAccess.CachedStorage.GetTrait(t.Name).ConfigureAwait(false);
            if (existingTrait == null)
            {
                try
                {
                    // Marks this trait name as being added by this flow so OnTraitSaved ignores
                    // the save it raises. The marker is reset in finally, so a throwing SaveTrait
                    // does not keep later saves of the same name hidden.
                    AddingTrait.Value = t.Name;
                    await _mapProjectManager.MapAccess.CachedStorage.SaveTrait(t).ConfigureAwait(false);
                }
                finally
                {
                    AddingTrait.Value = string.Empty;
                }
            }
            else if (!existingTrait.Equals(t))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.TemplateEditor_UpdateTraits_Trait___0___is_already_in_the_map_database___The_system_trait_is_not_allowed_to_replace_the_map_trait_if_the_map_trait_already_exists, t.Name));
            }
        }

        // This is a reference comparison on the lists, so a new list with the same items still
        // rebuilds CustomTraits. The save and the change event run in either case.
        if (!traits.Equals(Template.CustomTraits))
        {
            Template.CustomTraits.Clear();
            foreach (var t in traits)
            {
                Template.CustomTraits.Add(t);
            }
        }

        await SafeSaveTemplate(Template).ConfigureAwait(false);
        await RaiseTemplateChanged(Template).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates the icon.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>System.Object.</returns>
    public object CreateIcon(string name)
    {
        return TraitIconProvider.CreateIcon(name);
    }

    /// <summary>
    /// Registers the trait icon.
    /// </summary>
    /// <param name="traitName">Name of the trait.</param>
    /// <param name="icon">The icon.</param>
    public void RegisterTraitIcon(string traitName, AppIcon icon)
    {
        TraitIconProvider.RegisterTraitIcon(traitName, icon);
    }

    /// <summary>
    /// Registers the trait color.
    /// </summary>
    /// <param name="traitName">Name of the trait.</param>
    /// <param name="color">The color.</param>
    public void RegisterTraitColor(string traitName, Color color)
    {
        TraitIconProvider.RegisterTraitColor(traitName, color);
    }

    /// <summary>
    /// Gets the current configuration template.
    /// </summary>
    /// <returns>Task&lt;Template&gt;.</returns>
    public async Task<Template> GetCurrentConfigurationTemplate()
    {
        var templateName = GetTemplateName();

        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            // Returns the shared fake template when no map is loaded. This is the same static
            // instance that is used as the initial Template.
            return FakeTemplate;
        }

        var result = await _mapProjectManager.MapAccess.CachedStorage.GetTemplate(templateName).ConfigureAwait(false);
        return result ?? FakeTemplate;
    }

    /// <summary>
    /// Sets the active template.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <returns>Task.</returns>
    public Task SetActiveTemplate(Template template)
    {
        return SetActiveTemplate(template, saveToMap: true);
    }

    /// <summary>
    /// Creates a template from the enabled device data sources and the requested custom traits.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns>Task&lt;Template&gt;.</returns>
    public async Task<Template> CreateTemplate(CreateTemplateArgs request)
    {
        var storage = _mapProjectManager.MapAccess.CachedStorage;
        Template template;

        // Only sequential navigation builds the harvest template from the active plot collector.
        // Every other order gives an empty note-taking template, to which device traits and custom
        // traits are added below.
        if (request.NavigationOrder == NavigationOrder.Sequential)
        {
            template = new Template(ReservedTemplates.Harvest);

            var grainMeasurer = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface as IGrainMeasurer;
            if (grainMeasurer != null)
            {
                if (grainMeasurer.WeightDataSource != null)
                {
                    // Turns each grain data source on or off from the request names "Weight",
                    // "Moisture" and "TestWeight". This changes the device state, not just the
                    // template.
                    grainMeasurer.WeightDataSource.IsEnabled = request.DataSources.Contains("Weight");
                }

                if (grainMeasurer.MoistureDataSource != null)
                {
                    grainMeasurer.MoistureDataSource.IsEnabled = request.DataSources.Contains("Moisture");
                }

                if (grainMeasurer.TestWeightDataSource != null)
                {
                    grainMeasurer.TestWeightDataSource.IsEnabled = request.DataSources.Contains("TestWeight");
                }

                var storedWeightTrait = await storage.GetTrait("Weight").ConfigureAwait(false);
                // An explicit repetitive request is kept. Otherwise the stored Weight trait's flag
                // is carried over, so an existing repetitive map stays repetitive.
                if (!request.IsRepetitiveData)
                {
                    request.IsRepetitiveData = storedWeightTrait != null && storedWeightTrait.Repetitive;
                }

                // Weight is always saved when a grain measurer exists, even if "Weight" was not
                // requested or WeightDataSource is null.
                await storage.SaveTrait(request.IsRepetitiveData ? ReservedTraits.RepetitiveWeightTrait : ReservedTraits.WeightTrait).ConfigureAwait(false);

                if (grainMeasurer.WeightDataSource != null)
                {
                    await SaveDependencyTraits(grainMeasurer.WeightDataSource, request.IsRepetitiveData).ConfigureAwait(false);
                }

                if (request.DataSources.Contains("Moisture") && grainMeasurer.MoistureDataSource != null)
                {
                    await storage.SaveTrait(request.IsRepetitiveData ? ReservedTraits.RepetitiveMoistureTrait : ReservedTraits.MoistureTrait).ConfigureAwait(false);
                    await SaveDependencyTraits(grainMeasurer.MoistureDataSource, request.IsRepetitiveData).ConfigureAwait(false);
                }

                if (request.DataSources.Contains("TestWeight") && grainMeasurer.TestWeightDataSource != null)
                {
                    await storage.SaveTrait(ReservedTraits.TestWeightTrait).ConfigureAwait(false);
                    await SaveDependencyTraits(grainMeasurer.TestWeightDataSource, request.IsRepetitiveData).ConfigureAwait(false);
                }

                if (grainMeasurer.WeightDataSource != null)
                {
                    var weightTrait = await _mapProjectManager.MapAccess.CachedStorage.GetTrait("Weight").ConfigureAwait(false);
                    var weightDependencies = await GetDependencyTraits(grainMeasurer.WeightDataSource, request.IsRepetitiveData).ConfigureAwait(false);
                    // Relies on the Weight trait saved above to be in storage. The name is taken
                    // from the reserved trait, and a null lookup would be added as a null key.
                    template.DataSourcesAndDependencies.Add(weightTrait!, weightDependencies);
                }

                if (grainMeasurer.MoistureDataSource != null && request.DataSources.Contains("Moisture"))
                {
                    var moistureTrait = await _mapProjectManager.MapAccess.CachedStorage.GetTrait("Moisture").ConfigureAwait(false);
                    var moistureDependencies = await GetDependencyTraits(grainMeasurer.MoistureDataSource, request.IsRepetitiveData).ConfigureAwait(false);
                    template.DataSourcesAndDependencies.Add(moistureTrait!, moistureDependencies);
                }

                if (grainMeasurer.TestWeightDataSource != null && request.DataSources.Contains("TestWeight"))
                {
                    var testWeightTrait = await _mapProjectManager.MapAccess.CachedStorage.GetTrait("TestWeight").ConfigureAwait(false);
                    var testWeightDependencies = await GetDependencyTraits(grainMeasurer.TestWeightDataSource, request.IsRepetitiveData).ConfigureAwait(false);
                    template.DataSourcesAndDependencies.Add(testWeightTrait!, testWeightDependencies);
                }
            }

            // Grain data sources are left out here because they were handled above. With no grain
            // measurer, every data source of the collector is taken.
            var otherDataSources = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface?.DataSources
                .Where(ds => grainMeasurer == null
                             || ds != grainMeasurer.WeightDataSource
                             && ds != grainMeasurer.MoistureDataSource
                             && ds != grainMeasurer.TestWeightDataSource);

            foreach (var dataSource in otherDataSources ?? Enumerable.Empty<IDeviceProperty>())
            {
                if (!dataSource.IsEnabled)
                {
                    continue;
                }

                // Non-grain sources are first cached as non-repetitive. The later call with the
                // request's flag can only turn Repetitive on, following the OR rule in
                // GetTraitForDataSource.
                await AddDataSourceTrait(dataSource, false).ConfigureAwait(false);
                await SaveDependencyTraits(dataSource, false).ConfigureAwait(false);

                var dataSourceTrait = await GetTraitForDataSource(dataSource, request.IsRepetitiveData).ConfigureAwait(false);
                var dependencies = await GetDependencyTraits(dataSource, request.IsRepetitiveData).ConfigureAwait(false);
                template.DataSourcesAndDependencies.Add(dataSourceTrait, dependencies);
            }
        }
        else
        {
            template = new Template(ReservedTemplates.NoteTaking);
        }

        // Sources from all enabled devices are added in either navigation order. Adding a trait
        // that is already a key in DataSourcesAndDependencies may throw if that collection rejects
        // duplicate keys.
        foreach (var device in _pluginAccessor.AllEnabledDeviceInterfaces)
        {
            foreach (var dataSource in device.DataSources)
            {
                await AddDataSourceTrait(dataSource, request.IsRepetitiveData).ConfigureAwait(false);
                await SaveDependencyTraits(dataSource, request.IsRepetitiveData).ConfigureAwait(false);

                var dataSourceTrait = await GetTraitForDataSource(dataSource, request.IsRepetitiveData).ConfigureAwait(false);
                var dependencies = await GetDependencyTraits(dataSource, request.IsRepetitiveData).ConfigureAwait(false);
                template.DataSourcesAndDependencies.Add(dataSourceTrait, dependencies);
            }
        }

        if (!request.CustomTraits.Any())
        {
            return template;
        }

        foreach (var trait in request.CustomTraits)
        {
            // Custom traits already in the map are not overwritten. Traits with a duplicate name
            // in the request are added to the template only once, the first one winning.
            var existingTrait = await storage.GetTrait(trait.Name).ConfigureAwait(false);
            if (existingTrait == null)
            {
                await storage.SaveTrait(trait).ConfigureAwait(false);
            }

            if (template.CustomTraits.All(t => t.Name != trait.Name))
            {
                template.CustomTraits.Add(trait);
            }
        }

        return template;
    }

    /// <summary>
    /// Sets the active template.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <param name="saveToMap">if set to <c>true</c> [save to map].</param>
    /// <returns>Task.</returns>
    /// <exception cref="ArgumentNullException">template</exception>
    private async Task<bool> SetActiveTemplate(Template template, bool saveToMap)
    {
        ArgumentNullException.ThrowIfNull(template, nameof(template));

        var previousTemplate = Template;
        // Compared before Template is replaced, because the result decides whether the log, save,
        // icon update and change event run at all.
        var isSameTemplate = IsTemplateTheSame(previousTemplate, template);
        Template = template;

        // The show flags are reset on every call, even when the template is unchanged and the
        // method returns early. Each setter raises ShowHarvestTraitChanged, so this raises the
        // event three times per call.
        if (!_mapProjectManager.MapAccess.IsLoaded || !_navigationManager.IsNavigatorActive)
        {
            ShowWeight = false;
            ShowMoisture = false;
            ShowTestWeight = false;
        }
        else
        {
            ShowWeight = true;
            ShowMoisture = true;
            ShowTestWeight = true;
        }

        // Returns false so UpdateTemplate can tell that nothing was applied and keep the current
        // selection.
        if (isSameTemplate)
        {
            return false;
        }

        if (IsEmptyTemplateEnabled)
        {
            _logger.LogInformation("Deactivated template");
        }
        else
        {
            _logger.LogInformation("Activated template {@Template}", Template);
        }

        // Avoid false save as there is no map database.
        if (_mapProjectManager.MapAccess.IsLoaded && Template.Name != EmptyTemplateName && saveToMap)
        {
            await SafeSaveTemplate(template).ConfigureAwait(false);
        }

        await TraitIconProvider.UpdateTemplate(template).ConfigureAwait(false);

        // Passes the previous template. RaiseTemplateChanged pairs it with the new Template in the
        // event args.
        await RaiseTemplateChanged(previousTemplate).ConfigureAwait(false);

        return true;
    }

    /// <summary>
    /// Run code with no save on the template.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <returns>Task.</returns>
    private async Task SafeSaveTemplate(Template template)
    {
        try
        {
            // Marks this flow as saving this template name so WhenTemplateChanged can tell the
            // change came from here. The finally block clears it even when SaveTemplate throws, so
            // a failed save leaves no stale marker.
            SavingTemplate.Value = template.Name;
            await _mapProjectManager.MapAccess.CachedStorage.SaveTemplate(template).ConfigureAwait(false);
        }
        finally
        {
            SavingTemplate.Value = string.Empty;
        }
    }

    /// <summary>
    /// Notifies <see cref="ITemplateProvider.TemplateChanged"/>.
    /// </summary>
    /// <param name="previousTemplate">The previous template.</param>
    /// <returns>Task.</returns>
    private async Task RaiseTemplateChanged(Template previousTemplate)
    {
        await _eventManager.InvokeAsync(this, nameof(ITemplateProvider.TemplateChanged), new TemplateChangedEventArgs(Template, previousTemplate)).ConfigureAwait(false);
    }

    /// <summary>
    /// Raises the icon requested.
    /// </summary>
    /// <param name="e">E.</param>
    private void RaiseIconRequested(CreateIconEventArgs e)
    {
        _eventManager.RaiseEvent(this, e, nameof(ITraitVisualRegistry.IconRequested));
    }

    /// <summary>
    /// Updates the trait.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="repetitive">if set to <c>true</c> [repetitive].</param>
    /// <returns>Task.</returns>
    private async Task AddDataSourceTrait(IDeviceProperty property, bool repetitive = false)
    {
        var trait = await GetTraitForDataSource(property, repetitive).ConfigureAwait(false);
    }

    /// <summary>
    /// Adds the dependency trait if missing.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="repetitive">if set to <c>true</c> [repetitive].</param>
    /// <returns>Task.</returns>
    private async Task AddDependencyTraitIfMissing(IDeviceProperty property, bool repetitive = false)
    {
        var trait = await GetTraitForDependency(property, repetitive).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the dependency traits.
    /// </summary>
    /// <param name="dataSource">The source.</param>
    /// <param name="isRepetitive">if set to <c>true</c> [repetitive].</param>
    /// <returns>IList&lt;Trait&gt;.</returns>
    private async Task<IList<Trait>> GetDependencyTraits(IDeviceProperty dataSource, bool isRepetitive)
    {
        var traits = 
            await dataSource.Dependencies
                .ToAsyncEnumerable()
                .SelectAwait(async d => await GetTraitForDependency(d, isRepetitive).ConfigureAwait(false))
                .ToListAsync()
                .ConfigureAwait(false);

        return traits;
    }

    /// <summary>
    /// Gets the name of the template.
    /// </summary>
    /// <returns>System.String.</returns>
    private string GetTemplateName()
    {
        // With an active navigator, a sequential order picks Harvest and any other order picks
        // NoteTaking. Without a navigator, an active plot collector decides instead.
        return _navigationManager.IsNavigatorActive
                   ? (_navigationManager.Navigator!.NavigationOrder == NavigationOrder.Sequential ? ReservedTemplates.Harvest
                   : ReservedTemplates.NoteTaking)
                   : (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface == null ? ReservedTemplates.NoteTaking : ReservedTemplates.Harvest);
    }

    /// <summary>
    /// Loads the template.
    /// </summary>
    /// <returns>Task.</returns>
    private async Task LoadTemplate()
    {
        Template? template;

        // With no map loaded, an empty template is used. SetActiveTemplate then skips the save,
        // because the empty name is excluded there.
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            template = new Template(EmptyTemplateName);
        }
        else
        {
            var templateName = GetTemplateName();

            var result = await _mapProjectManager.MapAccess.CachedStorage.GetTemplate(templateName).ConfigureAwait(false);
            template = result ?? new Template(EmptyTemplateName);
        }

        await SetActiveTemplate(template).ConfigureAwait(false);
    }

    /// <summary>
    /// Notifies the show harvest trait changed.
    /// </summary>
    private void NotifyShowHarvestTraitChanged()
    {
        _eventManager.RaiseEvent(this, EventArgs.Empty, nameof(IHarvestDisplaySettings.ShowHarvestTraitChanged));
    }

    /// <summary>
    /// Handles the <see cref="MapAccess.TemplateChanged" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TemplateChangedEventArgs"/> instance containing the event data.</param>
    private async void OnTemplateChanged(object? sender, TemplateChangedEventArgs e)
    {
        await e.HandleAsync(async () =>
        {
            await UpdateTemplate(e).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Handles the <see cref="MapAccess.TraitSaved" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TraitSavedEventArgs"/> instance containing the event data.</param>
    private async void OnTraitSaved(object? sender, TraitSavedEventArgs e)
    {
        // Skips trait saves that come from UpdateCustomTraits on this async flow. AddingTrait is
        // AsyncLocal, so only saves started in the same logical call chain carry the name, and
        // saves from other flows still get through.
        if (AddingTrait.Value == e.Trait.Name)
        {
            return;
        }

        // Is the trait part of the current trait
        if (!Template.CustomTraits.Any(trait => e.Trait.Equals(trait)))
        {
            return;
        }

        await e.HandleAsync(async () =>
        {
            // Get the updated Template to see if its trait is any different
            var newTemplate = await _mapProjectManager.MapAccess.CachedStorage.GetTemplate(Template.Name).ConfigureAwait(false);

            await UpdateTemplate(new TemplateChangedEventArgs(newTemplate, Template)).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Saves the dependency traits.
    /// </summary>
    /// <param name="deviceProperty">The device property.</param>
    /// <param name="repetitive">if set to <c>true</c> [repetitive].</param>
    /// <returns>Task.</returns>
    private async Task SaveDependencyTraits(IDeviceProperty deviceProperty, bool repetitive = false)
    {
        foreach (var d in deviceProperty.Dependencies)
        {
            await AddDependencyTraitIfMissing(d, repetitive).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Updates the storage.
    /// </summary>
    private void UpdateStorage()
    {
        if (_currentAccess != null)
        {
            _currentAccess.TemplateChanged -= OnTemplateChanged;
            _currentAccess.TraitSaved -= OnTraitSaved;
        }

        // Cached traits belong to the previous map's storage, so they are dropped whenever the
        // access object is replaced.
        _traitMap.Clear();

        _currentAccess = _mapProjectManager.MapAccess;

        if (_currentAccess != null)
        {
            _currentAccess.TemplateChanged += OnTemplateChanged;
            _currentAccess.TraitSaved += OnTraitSaved;
        }
    }

    /// <summary>
    /// Updates the template.
    /// </summary>
    /// <param name="e">The <see cref="TemplateChangedEventArgs"/> instance containing the event data.</param>
    private async ValueTask UpdateTemplate(TemplateChangedEventArgs e)
    {
        // Update the traits on the fly without saving again, because change notification could be triggered again.
        var success = await SetActiveTemplate(e.Template, saveToMap: false).ConfigureAwait(false);
        // False means the incoming template matched the active one by name and traits, so the
        // selection is kept as is.
        if (!success)
        {
            return;
        }

        // if the template doesn't contain the selected trait any longer, remove it.
        if (!Template.CustomTraits.Contains(SelectedTrait!))
        {
            SelectedTrait = null;
        }
    }

    /// <summary>
    /// Handles the <see cref="ITraitVisualRegistry.IconRequested" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CreateIconEventArgs"/> instance containing the event data.</param>
    private void WhenIconRequested(object? sender, CreateIconEventArgs e)
    {
        RaiseIconRequested(e);
    }

    /// <summary>
    /// Handles the <see cref="INavigatorManager.NavigatorChanged" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="AsyncEventArgs"/> instance containing the event data.</param>
    private async void WhenNavigatorChanges(object? sender, AsyncEventArgs e)
    {
        await e.HandleAsync(async () =>
        {
            await LoadTemplate().ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Handles the <see cref="IMapProjectManager.ActiveMapChanged" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="AsyncEventArgs"/> instance containing the event data.</param>
    private async void WhenActiveMapActiveMapChanges(object? sender, AsyncEventArgs e)
    {
        // Switches the storage subscriptions and clears the trait cache before loading, so the
        // load reads from the new map with no traits left over from the old one.
        UpdateStorage();

        await e.HandleAsync(async () =>
        {
            await LoadTemplate().ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Handles the <see cref="MapAccess.TemplateChanged" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TemplateChangedEventArgs"/> instance containing the event data.</param>
    private async void WhenTemplateChanged(object? sender, TemplateChangedEventArgs e)
    {
        // only handle templates from this instance.
        if (SavingTemplate.Value != e.Template.Name)
        {
            return;
        }

        await e.HandleAsync(async () =>
        {
            await LoadTemplate().ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the trait for data source.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="isRepetitive">if set to <c>true</c> [is repetitive].</param>
    /// <returns>Task&lt;Trait&gt;.</returns>
    /// <exception cref="System.InvalidOperationException"></exception>
    private async ValueTask<Trait> GetTraitForDataSource(IDeviceProperty property, bool? isRepetitive)
    {
        // Needs a loaded map because every path reads or writes CachedStorage. Callers must check
        // IsLoaded first or handle the exception.
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            throw new InvalidOperationException("Unable to get trait for data source " + property.Name + " as map access is not currently available");
        }

        // Only use the map stored trait as we don't want system traits saved as map.
        var incomingPropertyId = property.GetId();

        // The cache is keyed by device property id and also by trait name (see below). A hit is
        // reused only when no repetitive flag was asked for or the flag matches.
        if (_traitMap.TryGetValue(incomingPropertyId, out var trait))
        {
            if (isRepetitive == null || trait.Repetitive == isRepetitive)
            {
                return trait;
            }
        }

        // On a cache hit with a flag mismatch, trait is the cached instance and gets changed in
        // place below. Otherwise a fresh trait is built through the CustomizeTrait event.
        if (trait is null)
        {
            trait = GetTraitForProperty(property, TraitDataSource.Device);
        }

        if (isRepetitive is not null)
        {
            // OR-ing means a call can switch Repetitive on but never off. For example, cached
            // false with a request for true becomes true, and cached true with a request for false
            // stays true.
            trait.Repetitive |= (bool)isRepetitive;
        }

        // Save it if it is missing
        var mapTrait = await _mapProjectManager.MapAccess.CachedStorage.GetTrait(trait.Name).ConfigureAwait(false);
        // Writes to the map when the trait is missing there, or when it has just become repetitive
        // and the stored copy is not. A stored repetitive trait is never downgraded from here.
        if (mapTrait is null || mapTrait.Repetitive != trait.Repetitive && trait.Repetitive)
        {
            await _mapProjectManager.MapAccess.CachedStorage.SaveTrait(trait).ConfigureAwait(false);
        }

        _traitMap.AddOrUpdate(incomingPropertyId, _ => trait, (_, _) => trait);

        if (!string.Equals(trait.Name, property.Name))
        {
            // Also keyed by trait name when customization renamed it, so lookups by either key
            // return the same instance.
            _traitMap.AddOrUpdate(trait.Name, _ => trait, (_, _) => trait);
        }

        return trait;
    }

    /// <summary>
    /// Gets the trait for dependency.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="isRepetitive">if set to <c>true</c> [is repetitive].</param>
    /// <returns>Task&lt;Trait&gt;.</returns>
    /// <exception cref="System.InvalidOperationException"></exception>
    private async ValueTask<Trait> GetTraitForDependency(IDeviceProperty property, bool? isRepetitive)
    {
        if (!_mapProjectManager.MapAccess.IsLoaded)
        {
            throw new InvalidOperationException("Unable to get trait for dependency " + property.Name + " as map access is not currently available");
        }

        // Only use the map stored trait as we don't want system traits saved as map.
        var incomingPropertyId = property.GetId();

        // Same caching and repetitive rules as GetTraitForDataSource, but a newly built trait uses
        // the Dependency source and so starts hidden.
        if (_traitMap.TryGetValue(incomingPropertyId, out var trait))
        {
            if (isRepetitive == null || trait.Repetitive == isRepetitive)
            {
                return trait;
            }
        }

        if (trait is null)
        {
            trait = GetTraitForProperty(property, TraitDataSource.Dependency);
        }

        if (isRepetitive is not null)
        {
            trait.Repetitive |= (bool)isRepetitive;
        }

        // Save it if it is missing
        var mapTrait = await _mapProjectManager.MapAccess.CachedStorage.GetTrait(trait.Name).ConfigureAwait(false);
        if (mapTrait is null || mapTrait.Repetitive != trait.Repetitive && trait.Repetitive)
        {
            await _mapProjectManager.MapAccess.CachedStorage.SaveTrait(trait).ConfigureAwait(false);
        }

        _traitMap.AddOrUpdate(incomingPropertyId, _ => trait, (_, _) => trait);

        if (!string.Equals(trait.Name, property.Name))
        {
            _traitMap.AddOrUpdate(trait.Name, _ => trait, (_, _) => trait);
        }

        return trait;
    }

    /// <summary>
    /// Gets the trait for property.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <param name="source">The source.</param>
    /// <returns>Trait.</returns>
    private Trait GetTraitForProperty(IDeviceProperty property, TraitDataSource source)
    {
        // Subscribers may fill in Name, DisplayName and IsRepetitive before the trait is built.
        // With no subscriber the event args keep whatever defaults they hold.
        var e = new DevicePropertyTraitCustomizationEventArgs(property);
        _eventManager.RaiseEvent(this, e, nameof(ITemplateContext.CustomizeTrait));

        var name = e.Name;
        var displayName = e.DisplayName;

        var trait = ReservedTraits.CreateTraitForProperty(property, source, name, displayName);
        // Only device data-source traits are visible. Dependency traits stay hidden, so
        // HarvestTraits leaves them out.
        trait.Hidden = source is not TraitDataSource.Device;

        trait.Repetitive = e.IsRepetitive;

        if (source == TraitDataSource.Device)
        {
            trait.DataSource = source;
        }

        // Descriptions longer than 200 characters are cut to the first 200. A null description
        // becomes an empty string.
        trait.Description = property.Description?.Length > MaxDescriptionLength
                                 ? property.Description[..MaxDescriptionLength]
                                 : property.Description ?? string.Empty;

        trait.SetUnits(property.DevicePropertyUnits.DefaultUnit, property.DevicePropertyUnits.MetricUnit,
                       property.DevicePropertyUnits.EnglishUnit);

        return trait;
    }

    /// <summary>
    /// Determines whether [is template the same] [the specified a].
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>true if [is template the same] [the specified a]; otherwise, false.</returns>
    private bool IsTemplateTheSame(Template a, Template b)
    {
        // Two empty templates count as the same regardless of their traits, so switching between
        // empty instances raises no change event. Other names compare case-insensitively, and
        // traits must match in order.
        if (a.Name == EmptyTemplateName && b.Name == EmptyTemplateName)
        {
            return true;
        }

        // SequenceEqual depends on order, so a template with the same traits in a different order
        // counts as changed.
        return string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase)
            && a.AllTraits.SequenceEqual(b.AllTraits);
    }

    /// <summary>
    /// Loads the template.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task Load()
    {
        await LoadTemplate().ConfigureAwait(false);
    }
}
