/*
 * Turns one diagnostics plugin into a set of selectable category view models and a lazily built
 * view bound to itself. The constructor builds categories from the provider's property containers,
 * skipping empty ones unless a custom group view exists, then adds the plugin's custom categories
 * and sorts them all by SortOrder. Each category gets WhenCategorySelected as a callback, so
 * selecting a category sets SelectedCategory here. The selection change handlers then deselect the
 * old category and copy the advanced flag to the new one. Load runs every category's Load
 * concurrently, and Dispose releases categories and buttons.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Views.Diagnostics;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf.ViewModels;

using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

public partial class DiagnosticPluginViewModel : ViewModelBase
{
    /// <summary>
    /// Holds default and custom categories together, in SortOrder order once the constructor
    /// finishes.
    /// </summary>
    private readonly List<DiagnosticsCategoryViewModel> _categories;
    private readonly IViewFactory _viewFactory;
    
    [ObservableProperty] private IList<IconButtonViewModel> _diagnosticsButtons;

    private IView? _diagnosticView;

    [ObservableProperty] private bool _isAdvancedEnabled;

    [ObservableProperty] private DiagnosticsCategoryViewModel _selectedCategory;

    public DiagnosticPluginViewModel(
        IPluginService<IDiagnosticsProvider> pluginService,
        IViewFactory viewFactory,
        ILogger<DiagnosticPluginViewModel> logger) : base(logger)
    {
        PluginService = pluginService ?? throw new ArgumentNullException(nameof(pluginService));
        _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));

        _categories = [];
        ICustomDiagnosticsProvider? customDiagnosticsProvider = pluginService.ServiceInterface as ICustomDiagnosticsProvider;

        foreach (CategorizedPropertyContainer<IDeviceDiagnostic> category in pluginService.ServiceInterface.Diagnostics)
        {
            // Do not allow categories without any properties (unless there is a custom view for the category) to be added as a category.
            bool shouldShowCategory = category.PropertyGroups.Any(pg => pg.Properties.Count > 0);
            // A category with no properties is kept only if the custom provider supplies a group
            // view under its exact CategoryName.
            if (shouldShowCategory is false && customDiagnosticsProvider?.GetCustomGroupViews().ContainsKey(category.CategoryName) is true)
            {
                shouldShowCategory = true;
            }

            if (shouldShowCategory is false)
            {
                continue;
            }

            DiagnosticsDefaultCategoryViewModel categoryViewModel = new(category, pluginService, WhenCategorySelected, this);
            _categories.Add(categoryViewModel);
        }

        // Retrieve any custom categories defined by the plugin.
        IReadOnlyList<IDiagnosticViewProvider> customCategories = customDiagnosticsProvider?.GetCustomCategoryViews() ?? Array.Empty<IDiagnosticViewProvider>();
        foreach (IDiagnosticViewProvider customCategory in customCategories)
        {
            _categories.Add(new DiagnosticsCustomCategoryViewModel(customCategory, pluginService, WhenCategorySelected, this));
        }

        // Sort the categories by their indicated sort order.
        _categories.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));

        // Retrieve any buttons that should be shown in the plugin;
        List<IconButtonViewModel>? buttonVms = customDiagnosticsProvider?.GetDiagnosticsButtons().ToList();
        // Falls back to an empty list when there is no custom provider, so Dispose can always
        // enumerate and clear the buttons.
        DiagnosticsButtons = buttonVms ?? new List<IconButtonViewModel>();

        // Stays null when no category qualified; OnSelectedCategoryChanged then returns without
        // marking anything selected.
        SelectedCategory = _categories.FirstOrDefault();
    }

    public IList<DiagnosticsCategoryViewModel> Categories => _categories;

    /// <summary>
    /// The view is created and bound on first access only, and later reads return the same
    /// instance.
    /// </summary>
    public IView DiagnosticsView => _diagnosticView ??= BuildView();

    /// <summary>
    /// Name precedence is a non-null custom display name, then the device's name, then the plugin's
    /// display name, and finally the plugin's name.
    /// </summary>
    public string DisplayName
    {
        get
        {
            // If we can use a custom display name, do so.
            if (PluginService.ServiceInterface is ICustomDiagnosticsProvider { DisplayName: not null } customProvider)
            {
                return customProvider.DisplayName;
            }

            if (PluginService.ServiceInterface is Device device)
            {
                return device.DisplayName;
            }

            return PluginService.Plugin.DisplayName ?? PluginService.Plugin.Name;
        }
    }

    public string? ImagePath => PluginService.Plugin.Image;

    public IPluginService<IDiagnosticsProvider> PluginService { get; }

    public virtual Task Load()
    {
        // Categories load concurrently, and the returned task completes once all of them finish. A
        // failing category is logged and shown as a toast instead of faulting the whole load, so
        // the other categories still load.
        return Parallel.ForEachAsync(Categories, async (model, _) =>
        {
            try
            {
                await model.Load();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to load {Category}", model.DisplayName);
                await ToastNotification.ShowError($"An unexpected error occurred while loading the {model.DisplayName} diagnostics view");
            }
        });
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Categories is not null)
        {
            foreach (DiagnosticsCategoryViewModel category in Categories)
            {
                category.Dispose();
            }
        }

        // Buttons are disposed and the list cleared after the categories have been disposed.
        foreach (IconButtonViewModel button in DiagnosticsButtons)
        {
            button.Dispose();
        }

        DiagnosticsButtons.Clear();
    }

    private IView BuildView()
    {
        IView diagnosticsView = _viewFactory.CreateView<DiagnosticPluginView>();
        diagnosticsView.BindViewModel(this);
        return diagnosticsView;
    }

    /// <summary>
    /// Occurs when one of the diagnostics categories is selected.
    /// </summary>
    /// <param name="vm">The view model that was selected.</param>
    private void WhenCategorySelected(DiagnosticsCategoryViewModel vm) => SelectedCategory = vm;

    /// <summary>
    /// Only the currently selected category receives the new flag. Other categories pick it up in
    /// OnSelectedCategoryChanged when they become selected.
    /// </summary>
    partial void OnIsAdvancedEnabledChanged(bool value)
    {
        if (SelectedCategory is not null)
        {
            SelectedCategory.IsAdvancedEnabled = IsAdvancedEnabled;
        }
    }

    /// <summary>
    /// Clearing the old category's IsSelected before the new one is set keeps at most one category
    /// marked selected.
    /// </summary>
    partial void OnSelectedCategoryChanging(DiagnosticsCategoryViewModel? oldValue, DiagnosticsCategoryViewModel? newValue)
    {
        if (oldValue is not null)
        {
            oldValue.IsSelected = false;
        }
    }

    partial void OnSelectedCategoryChanged(DiagnosticsCategoryViewModel? value)
    {
        if (value is null)
        {
            return;
        }

        // Setting IsSelected raises the category's callback, which assigns this same value again.
        // Because the value is unchanged, the generated setter does not rerun this handler.
        value.IsSelected = true;
        value.IsAdvancedEnabled = IsAdvancedEnabled;
    }
}
