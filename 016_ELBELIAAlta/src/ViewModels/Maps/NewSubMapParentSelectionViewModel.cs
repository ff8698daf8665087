/*
 * Offers the existing maps as possible parents of a sub-map and preselects the first one. The page
 * validates only while a parent is selected, so with no maps the selection stays null and Next is
 * blocked.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Page of a sub-map: the map it is cut from.
/// </summary>
public partial class NewSubMapParentSelectionViewModel : NewMapStepViewModel
{
    [ObservableProperty]
    private SystemMapInfo? _selectedParent;

    public NewSubMapParentSelectionViewModel(IEnumerable<SystemMapInfo> maps)
    {
        ParentMaps = new ObservableCollection<SystemMapInfo>(maps);
        SelectedParent = ParentMaps.FirstOrDefault();
    }

    public ObservableCollection<SystemMapInfo> ParentMaps { get; }

    public override bool Validate() => SelectedParent is not null;
}
