using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// What an export writes: the identifiers in the order the user puts them, the traits chosen and
/// whether each cycle's data is added.
/// </summary>
public partial class ExportOptionsViewModel : ViewModelBase
{
    [ObservableProperty]
    private bool _includeCycleData;

    /// <summary>
    /// The export screen that holds these options, for the map or, when one is given, its sub-map.
    /// </summary>
    public static ExportMapMessage GetLightboxMessage(SystemMapInfo map, SubMapInfo? subMap = null) => new(map, subMap);

    public ObservableCollection<SpatialAttribute> Identifiers { get; } = new();

    public ObservableCollection<SpatialAttribute> SelectableTraits { get; } = new();

    public ObservableCollection<SpatialAttribute> SelectedTraits { get; } = new();

    /// <summary>
    /// The columns in file order: collection date, identifiers, selected traits, quick note and
    /// sequence number.
    /// </summary>
    public IList<SpatialAttribute> GetExportAttributes()
    {
        var attributes = new List<SpatialAttribute> { SpatialAttribute.CollectionDate };
        attributes.AddRange(Identifiers);
        attributes.AddRange(SelectedTraits);
        attributes.Add(SpatialAttribute.QuickNote);
        attributes.Add(SpatialAttribute.SequenceNumber);
        return attributes;
    }

    public void MoveIdentifier(SpatialAttribute identifier, int offset)
    {
        var index = Identifiers.IndexOf(identifier);
        var target = index + offset;
        if (index >= 0 && target >= 0 && target < Identifiers.Count)
        {
            Identifiers.Move(index, target);
        }
    }
}
