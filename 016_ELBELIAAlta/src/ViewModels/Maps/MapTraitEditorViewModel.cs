/*
 * Loads one trait into editable fields through Edit, lets the user change its length and either
 * its default value or its pick list values, and on Save writes them back to the trait object,
 * stores it through the map storage access and hides the screen. For a pick list, DefaultValue
 * holds the value to be added next, and AddPickListValue clears it once that value is added.
 * MinLength and the command states follow DefaultValue and Length through the generated change
 * notifications.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Edits a trait of the active map: its default value and length, or the values of a pick list.
/// </summary>
[Injectable(InjectAs.Transient)]
public partial class MapTraitEditorViewModel : ScreenViewModel<MapTraitEditorMessage>
{
    private readonly IMapStorageAccess _mapStorageAccess;

    [ObservableProperty]
    private Trait? _selectedTrait;

    /// <summary>
    /// Any change raises MinLength's change and re-queries whether AddPickListValueCommand may run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MinLength))]
    [NotifyCanExecuteChangedFor(nameof(AddPickListValueCommand))]
    private object? _defaultValue;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private int _length;

    [ObservableProperty]
    private int _maxLength;

    public MapTraitEditorViewModel(IMapStorageAccess mapStorageAccess, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
    }

    public ObservableCollection<string> PickListValues { get; } = new();

    public bool IsPickList => SelectedTrait?.IsPickList == true;

    /// <summary>
    /// The length must hold the default value.
    /// </summary>
    public int MinLength => DefaultValue is null ? 1 : Convert.ToString(DefaultValue, CultureInfo.CurrentCulture)!.Length;

    public override Task OnAppearing(MapTraitEditorMessage message)
    {
        Edit(message.SelectedTrait);
        return base.OnAppearing(message);
    }

    public void Edit(Trait trait)
    {
        SelectedTrait = trait;
        PickListValues.Clear();
        // Only numeric and date types get a fixed ceiling (10 and 2000); every other type keeps
        // the MaxLength it already had.
        MaxLength = trait.DataType switch
        {
            DataType.Int or DataType.Float => 10,
            DataType.DateTime => 2000,
            _ => MaxLength,
        };
        Length = trait.Length;
        if (trait.IsPickList)
        {
            foreach (var value in trait.PickListValues)
            {
                PickListValues.Add(value);
            }

            // A pick list keeps no default here, so the next value to add starts out empty.
            DefaultValue = null;
        }
        else
        {
            DefaultValue = trait.DefaultValue;
        }

        // IsPickList is computed from SelectedTrait and gets no generated notification, so it is
        // raised here after the trait is set.
        OnPropertyChanged(nameof(IsPickList));
    }

    private bool CanAddPickListValue()
    {
        var value = Convert.ToString(DefaultValue, CultureInfo.CurrentCulture);
        // The command is enabled while the value is empty or not yet listed. For example, with "A"
        // listed, typing "A" disables it and typing "B" enables it.
        return string.IsNullOrEmpty(value) || !PickListValues.Contains(value);
    }

    [RelayCommand(CanExecute = nameof(CanAddPickListValue))]
    private void AddPickListValue()
    {
        var value = Convert.ToString(DefaultValue, CultureInfo.CurrentCulture);
        // A null value adds nothing, and only one blank entry is kept: a blank value is stored as
        // an empty string only when the list has no blank entry yet.
        if (DefaultValue is null || (string.IsNullOrWhiteSpace(value) && PickListValues.Any(string.IsNullOrWhiteSpace)))
        {
            return;
        }

        PickListValues.Add(string.IsNullOrWhiteSpace(value) ? string.Empty : value);
        DefaultValue = null;
    }

    [RelayCommand]
    private void RemovePickListValue(string value) => PickListValues.Remove(value);

    private bool CanSave() => SelectedTrait is not null && Length >= MinLength;

    /// <summary>
    /// Stores the trait; a pick list value still typed is added first, and the length grows to
    /// hold the longest pick list value.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    public async Task Save()
    {
        var trait = SelectedTrait!;
        if (trait.IsPickList)
        {
            // The value still pending in DefaultValue is added first. This does nothing when it is
            // null or a second blank.
            AddPickListValue();
            trait.PickListValues = PickListValues.ToList();
            // For example, values "Red" and "Yellow" with length 3 raise it to 6. An empty list
            // leaves the length unchanged.
            Length = Math.Max(Length, PickListValues.Select(v => v.Length).DefaultIfEmpty(0).Max());
        }
        else
        {
            trait.DefaultValue = DefaultValue;
        }

        // Both kinds of trait get the edited length before the trait is stored.
        trait.Length = Length;
        await _mapStorageAccess.Storage.SaveTrait(trait).ConfigureAwait(false);
        // The screen is hidden only when it was opened through a message.
        if (Message is not null)
        {
            await Message.TryHide().ConfigureAwait(false);
        }
    }
}
