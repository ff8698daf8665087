using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Plugins;
using ELBELIA.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// General purpose wrapper viewmodel that represents a plugin category
/// </summary>
public sealed partial class PluginCategoryViewModel : ViewModelBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PluginCategoryViewModel"/> class
    /// </summary>
    /// <param name="grouping">Plugin grouping for this category</param>
    /// <param name="plugins">Plugins in this group</param>
    public PluginCategoryViewModel(PluginGrouping grouping, IReadOnlyList<PluginViewModel> plugins)
    {
        Grouping = grouping;

        // Copy before sorting so the caller's list is left in its original order.
        var sorted = plugins.ToList();
        sorted.Sort((model1, model2) => PluginSortComparer.Default.Compare(model1, model2));
        Plugins = sorted;

        var groups = new Dictionary<PluginGrouping, PluginGroupViewModel>();

        // Walking the sorted list keeps the plugin order inside each sub-group.
        foreach (var plugin in sorted)
        {
            PluginGrouping? subGroup = null;
            if (plugin.Creator.ConfigurationData != null && plugin.Creator.ConfigurationData.TryGetValue("subgroup", out var subGroupObject))
            {
                // A "subgroup" value of any other type counts as no grouping, the same as a
                // missing key.
                subGroup = subGroupObject as PluginGrouping;
            }

            subGroup ??= PluginGroupViewModel.NoGrouping;

            // The dictionary keys on PluginGrouping, so two groupings with one name but different
            // display names become separate groups.
            if (!groups.ContainsKey(subGroup))
            {
                // The first plugin goes in through the constructor; later ones are added directly.
                groups.Add(subGroup, new PluginGroupViewModel(subGroup, plugin));
            }
            else
            {
                groups[subGroup].Plugins.Add(plugin);
            }
        }

        var groupList = groups.Values.ToList();
        // Groups are ordered by the fixed ranking, not by the order their first plugin appeared.
        groupList.Sort(PluginGroupSortComparer.Default);
        Groups = groupList;
    }

    /// <summary>
    /// Gets the display name of this plugin category
    /// </summary>
    public string DisplayName => Grouping.GroupDisplayName;

    /// <summary>
    /// Gets the grouping for this plugin category
    /// </summary>
    public PluginGrouping Grouping { get; }

    /// <summary>
    /// Gets collections of plugin groups for this category
    /// </summary>
    public IReadOnlyList<PluginGroupViewModel> Groups { get; }

    /// <summary>
    /// Gets collections of plugins matching this category
    /// </summary>
    public IReadOnlyList<PluginViewModel> Plugins { get; }

    /// <summary>
    /// Gets or sets a value indicating if this plugin category is selected
    /// </summary>
 	[ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Plugin sorting comparer
    /// </summary>
    internal sealed class PluginSortComparer : IComparer<PluginViewModel>
    {

        /// <summary>
        /// Gets the default sorting comparer
        /// </summary>
        public static PluginSortComparer Default { get; } = new();

        /// <summary>
        /// Compares two <see cref="PluginViewModel"/> and returns a value indicating the relative sort order
        /// </summary>
        /// <param name="x">vm to compare</param>
        /// <param name="y">vm to compare</param>
        /// <returns>relative sorting order. Lower appears first</returns>
        public int Compare(PluginViewModel? x, PluginViewModel? y)
        {
            // A null on either side counts as equal, so nulls keep no defined place.
            if (x == null || y == null)
            {
                return 0;
            }

            // Local function that detemines which view models should appear first
            bool ShowFirst(IPlugin vm)
            {
                // Grain gage and moisture probe devices come before all other plugins, whatever
                // their names.
                return vm.Manifest.PluginType is PluginType.GrainGageDevice or PluginType.MoistureProbeDevice;
            }

            var firstX = ShowFirst(x);
            var firstY = ShowFirst(y);
            int result;
            if (firstX == firstY)
            {
                // Natural order puts "Probe 2" before "Probe 10".
                result = NaturalSort.Compare(x.DisplayName, y.DisplayName);
            }
            else if (firstX)
            {
                result = -1;
            }
            else
            {
                result = 1;
            }

            return result;
        }
    }

    private sealed class PluginGroupSortComparer : IComparer<PluginGroupViewModel>
    {
        public static PluginGroupSortComparer Default { get; } = new();

        /// <inheritdoc />
        public int Compare(PluginGroupViewModel? x, PluginGroupViewModel? y)
        {
            // Lower rank sorts first; reserved sub-group names share ranks with their literal
            // counterparts, and unknown names all rank 8.
            static int GetSortOrder(PluginGroupViewModel group)
            {
                return group.Name switch
                {
                    "GrainGages" => 1,
                    var name when name == ReservedPluginSubGroups.GrainGage.GroupName => 1,
                    "Devices" => 2,
                    var name when name == ReservedPluginSubGroups.GrainGageDevice.GroupName => 2,
                    var name when name == ReservedPluginSubGroups.Gnss.GroupName => 3,
                    var name when name == ReservedPluginSubGroups.Data.GroupName => 4,
                    var name when name == ReservedPluginSubGroups.GrainGageDerivative.GroupName => 5,
                    "GrainGageAttachments" => 6,
                    "ObservationWedges" => 7,
                    _ => 8,
                };
            }

            if (x == null || y == null)
            {
                return 0;
            }

            var group1 = GetSortOrder(x);
            var group2 = GetSortOrder(y);
            // Within one rank, display names compare ordinally, so case counts and "B" sorts
            // before "a".
            return group1 == group2 ? string.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal) : group1.CompareTo(group2);
        }
    }
}
