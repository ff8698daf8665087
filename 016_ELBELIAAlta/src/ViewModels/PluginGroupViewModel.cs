using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Plugins;
using DorneBex.Mvvm.ViewModel;
using Newtonsoft.Json;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// General purpose wrapper viewmodel that represents a group of plugins
/// </summary>
public sealed partial class PluginGroupViewModel : ViewModelBase
{
    /// <summary>
    /// Collapsed state per sub-group name, shared by every instance and persisted as JSON in user
    /// settings.
    /// </summary>
    private static readonly Dictionary<string, bool> GroupingStates;

    private bool _isCollapsed;

    /// <summary>
    /// Static constructor for <see cref="PluginGroupViewModel"/>
    /// </summary>
    static PluginGroupViewModel()
    {
        GroupingStates = new Dictionary<string, bool>();

        if (!string.IsNullOrEmpty(Settings.Default.PluginSubGroupings))
        {
            try
            {
                // A null or malformed setting must not stop type initialisation; a failed parse
                // leaves the empty dictionary in place.
                GroupingStates = JsonConvert.DeserializeObject<Dictionary<string, bool>>(Settings.Default.PluginSubGroupings);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginGroupViewModel"/> class
    /// </summary>
    /// <param name="grouping">Plugin grouping for this group</param>
    /// <param name="plugins">Plugins in this grouping</param>
    public PluginGroupViewModel(PluginGrouping grouping, params PluginViewModel[] plugins)
    {
        Name = grouping.GroupName;
        DisplayName = grouping.GroupDisplayName;
        // A stored state is restored through the setter, which then saves settings again only if
        // the value is true.
        if (GroupingStates.TryGetValue(Name, out var isCollapsed))
        {
            IsCollapsed = isCollapsed;
        }
        else if(!string.IsNullOrEmpty(Name))
        {
            // An unnamed group is never recorded, so the setter below is the only place that can
            // write an empty name.
            GroupingStates.Add(Name, false);
        }

        foreach (var plugin in plugins)
        {
            Plugins.Add(plugin);
        }
    }

    /// <summary>
    /// Gets the name of this plugin grouping that is to be displayed
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Gets a value indicating if this is a named grouping and has multiple plugins
    /// </summary>
    public bool HasGroup => (!string.IsNullOrEmpty(DisplayName) || !string.IsNullOrEmpty(Name)) && Plugins.Count > 1;

    /// <summary>
    /// Gets or sets a value indicating if the plugins in this group are collapsed
    /// </summary>
    public bool IsCollapsed
    {
        get => _isCollapsed;
        set
        {
            if (value != _isCollapsed)
            {
                _isCollapsed = value;
                OnPropertyChanged();

                // The indexer adds or overwrites, so a name missing from the dictionary is no
                // error here.
                GroupingStates[Name] = _isCollapsed;
                // Every toggle rewrites and saves the whole map, including defaults added for
                // groups never toggled.
                Settings.Default.PluginSubGroupings = JsonConvert.SerializeObject(GroupingStates);
                Settings.Default.Save();
            }
        }
    }

    /// <summary>
    /// Gets a collection of plugins belonging to this category
    /// </summary>
    public IList<PluginViewModel> Plugins { get; } = new List<PluginViewModel>();

    /// <summary>
    /// Gets the category name
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets grouping for plugin with no grouping set
    /// </summary>
    public static PluginGrouping NoGrouping => new(string.Empty, string.Empty);
    /// <summary>
    /// Toggles the collapsed state
    /// </summary>
    [RelayCommand]
    private void ToggleCollapse()
    {
        IsCollapsed = !IsCollapsed;
    }
}
