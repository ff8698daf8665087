using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// First page of the new map wizard: name, description and kind of the map.
/// </summary>
public partial class NewMapSelectionViewModel : NewMapStepViewModel
{
    public const int MaximumMapNameLength = 50;

    private readonly IReadOnlyCollection<string> _existingMapNames;

    [ObservableProperty]
    private string _mapName = string.Empty;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private NewMapType _mapType = NewMapType.RangeRow;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    public NewMapSelectionViewModel(IReadOnlyCollection<string> existingMapNames)
    {
        _existingMapNames = existingMapNames ?? throw new ArgumentNullException(nameof(existingMapNames));
    }

    /// <summary>
    /// A name must be given, fit a file name and the longest map name, and be new (a sub-map's
    /// name only needs to be new within its map).
    /// </summary>
    public override bool Validate()
    {
        var name = MapName?.Trim() ?? string.Empty;
        if (name.Length == 0)
        {
            ErrorMessage = Resource.NewMapViewModel_this_Map_Name_Required;
        }
        else if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Length > MaximumMapNameLength)
        {
            ErrorMessage = Resource.NewMapViewModel_this_Map_name_contains_invalid_characters;
        }
        else if (MapType != NewMapType.Submap && _existingMapNames.Contains(name))
        {
            ErrorMessage = Resource.NewMapViewModel_this_A_map_with_this_name_already_exists;
        }
        else
        {
            ErrorMessage = string.Empty;
        }

        return ErrorMessage.Length == 0;
    }
}
