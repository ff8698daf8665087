/*
 * Builds a diagnostics category from a device property container: each non-empty property group
 * becomes a group view model, and any custom group views that a custom provider offers for the
 * same category name are appended after them in Groups. The plugin's Enabled and Disabled events
 * are forwarded to the property groups as connect and disconnect notices, starting with a connect
 * notice in the constructor when the plugin is already enabled. Changes to the advanced flag go to
 * both kinds of group, and Dispose releases both and unsubscribes the plugin events.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

public sealed class DiagnosticsDefaultCategoryViewModel : DiagnosticsCategoryViewModel
{
	private readonly CategorizedPropertyContainer<IDeviceDiagnostic> _category;
	private readonly List<object> _groups;

	public DiagnosticsDefaultCategoryViewModel(CategorizedPropertyContainer<IDeviceDiagnostic> category, IPluginService<IDiagnosticsProvider> provider, Action<DiagnosticsCategoryViewModel> selectedAction, DiagnosticPluginViewModel parent) : base(provider, selectedAction, parent)
	{
		ArgumentNullException.ThrowIfNull(provider,nameof(provider));
		_category = category ?? throw new ArgumentNullException(nameof(category));

		// Empty groups are dropped, and each new group takes the current advanced flag so its
		// visible list matches this category from the start.
		_propertyGroups = _category.PropertyGroups
			.Where(g => g.Properties.Count > 0)
			.Select(grp => new DiagnosticsPropertyGroupViewModel(grp) { IsAdvancedEnabled = IsAdvancedEnabled }).ToList();

		if (provider.Plugin.PluginInterface.IsEnabled)
		{
			foreach (var d in _propertyGroups)
			{
				d.NotifyConnected();
			}
		}

		_groups = new List<object>();
		_groups.AddRange(_propertyGroups);


		//Add custom diagnostic providers if any


		if (provider.ServiceInterface is ICustomDiagnosticsProvider c)
		{
			IList<DiagnosticViewProvider> customGroups;
            // Custom groups are keyed by the raw category name, not the display name; with no
            // match CustomGroups stays null, which the later null checks allow for.
            if (c.GetCustomGroupViews().TryGetValue(category.CategoryName, out customGroups))
            {
                CustomGroups = customGroups;
                _groups.AddRange(CustomGroups);
            }
        }

		Provider.Plugin.PluginInterface.Enabled += WhenPluginEnabled;
		Provider.Plugin.PluginInterface.Disabled += WhenPluginDisabled;
	}

    private readonly List<DiagnosticsPropertyGroupViewModel> _propertyGroups;
    public IList<DiagnosticViewProvider> CustomGroups { get; }

	public override string DisplayName => _category.CategoryDisplayName ?? _category.CategoryName;

	public IList<object> Groups => _groups;

	public override ButtonIcons Icon
	{
		get
		{
            string categoryName = _category.CategoryName;
			// Exact names are tested first, then substrings in this order, so a name such as
			// ActuatorLevelDetect gets Refresh, not Wifi; a null name skips all of these and falls
			// through to the custom provider.
			if (categoryName == "Weight")
			{
				return ButtonIcons.Weight;
			}
			else if (categoryName == "Moisture")
			{
				return ButtonIcons.Moisture;
			}
			else if (categoryName == "TestWeight")
			{
				return ButtonIcons.HandLeft;
			}
			else if (categoryName is not null && categoryName.Contains(ReservedPropertyGroupings.HealthCategoryName))
			{
				return ButtonIcons.Health;
			}
			else if (categoryName is not null && categoryName.Contains("LevelDetect"))
			{
				return ButtonIcons.Refresh;
			}
			else if (categoryName is not null && categoryName.Contains("Actuator"))
			{
				return ButtonIcons.Wifi;
			}
			else if (Provider.ServiceInterface is ICustomDiagnosticsProvider custom)
			{
				// A null icon from the provider gives Default; otherwise it is mapped to
				// ButtonIcons by member name.
				return custom.GetDiagnosticIcon(_category) is { } icon ? Enum.Parse<ButtonIcons>(icon.ToString()) : ButtonIcons.Default;
			}

			return ButtonIcons.Default;
		}
	}

	public override int SortOrder => _category.SortOrder;
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (_propertyGroups is not null)
        {
            foreach(var p in _propertyGroups)
            {
                p.Dispose();
            }
        }
        if (CustomGroups is not null)
        {
            foreach (var c in CustomGroups)
            {
                c.Dispose();
            }
        }

        try
		{
			Provider.Plugin.PluginInterface.Enabled -= WhenPluginEnabled;
			Provider.Plugin.PluginInterface.Disabled -= WhenPluginDisabled;
		}
		catch(ObjectDisposedException) { } //just ignore this, the plugin has been disposed we can't/don't need to unsubscribe
    }
    protected override void WhenIsAdvancedEnabledChanged()
    {
        if (CustomGroups is not null)
        {
            foreach (var c in CustomGroups)
            {
                c.IsAdvancedEnabled =IsAdvancedEnabled;
            }
        }

        // Property groups rebuild their visible lists when this changes.
        foreach (var p in _propertyGroups)
        {
            p.IsAdvancedEnabled = IsAdvancedEnabled;
        }
    }
    /// <summary>
    /// Only the property groups receive these notices; custom group views are not told.
    /// </summary>
    private void WhenPluginDisabled(object sender, DisabledEventArgs e)
    {
		foreach (var grp in _propertyGroups)
		{
			grp.NotifyDisconnected();
        }
    }

    private void WhenPluginEnabled(object sender, EnabledEventArgs e)
    {
        foreach (var grp in _propertyGroups)
        {
            grp.NotifyConnected();
        }
    }
}
