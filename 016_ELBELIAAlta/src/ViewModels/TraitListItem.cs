/*
 * Wraps one trait as a leaf entry in a settings panel and exposes its fields for binding, raising
 * change notifications around each write to the trait itself. The description view is created on
 * first request, with this item as its data context. The item listens to the storage's trait-saved
 * event to refresh bindings, and two items are equal when they wrap equal traits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views.SetupViews;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf.ViewModels;
using DorneBex.Wpf.Views;
using Microsoft.Extensions.Logging;
using IconButtonViewModel = ELBELIA.Alta.Setup.IconButtonViewModel;

namespace ELBELIA.Alta.ViewModels;

public partial class TraitListItem : ViewModelBase, ISettingPanelItem
{
    #region Properties

    [ObservableProperty] private bool _isLastSelected;

    [ObservableProperty] private Trait _trait;

    /// <summary>
    /// Cached so that repeated reads of View return the same control instead of building a new one.
    /// </summary>
    private FrameworkElement? _traitDescriptionView;

    #endregion

    public TraitListItem(Trait trait, ISystemStorage storage, ILogger<TraitListItem> logger) : base(logger)
    {
        _trait = trait;

        // The storage raises this for every saved trait, so OnTraitSaved filters by name.
        storage.TraitSaved += OnTraitSaved;
    }

    #region From TraitViewModel

    public DataType DataType => Trait.DataType;

    public object? DefaultValue
    {
        get => Trait.DefaultValue;
        set
        {
            // The value lives only on the wrapped trait, and notifications bracket the write so
            // bound views see both the old and the new value.
            OnPropertyChanging(nameof(DefaultValue));
            Trait.DefaultValue = value;
            OnPropertyChanged(nameof(DefaultValue));
        }
    }

    public string Description
    {
        get => Trait.Description;
        set
        {
            OnPropertyChanging(nameof(Description));
            Trait.Description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    public int Length
    {
        get => Trait.Length;
        set
        {
            OnPropertyChanging(nameof(Length));
            Trait.Length = value;
            OnPropertyChanged(nameof(Length));
        }
    }

    public string Type
    {
        get => Trait.TypeAsText;
        set
        {
            OnPropertyChanging(nameof(Type));
            Trait.TypeAsText = value;
            OnPropertyChanged(nameof(Type));
        }
    }

    #endregion

    #region IGeneralSettingItem

    public IEnumerable<ISettingPanelItem> Children => Array.Empty<ISettingPanelItem>();

    public bool HasChildren => false;

    public string DisplayName
    {
        get
        {
            // A blank display name falls back to the name with every "_LIST_" removed, so
            // "_LIST_Color" becomes "Color".
            return !string.IsNullOrWhiteSpace(Trait.DisplayName) ? Trait.DisplayName :
                Trait.Name.StartsWith("_LIST_") ? Trait.Name.Replace("_LIST_", string.Empty) : Trait.Name;
        }
    }

    public string Name => Trait.Name;

    public object View => _traitDescriptionView ??= new SelectedTraitDescriptionView { DataContext = this };

    public ValueTask OnSelected()
    {
        return ValueTask.CompletedTask;
    }

    public virtual bool IsVisible => true;

    public IEnumerable<IconButtonViewModel> Buttons => Array.Empty<IconButtonViewModel>();

    public void Cleanup() => Dispose();

    #endregion

    #region Equality

    public bool Equals(TraitListItem? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Identity is delegated to the wrapped trait, which matches GetHashCode below.
        return Equals(other.Trait, Trait);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact type check means an instance of a subclass is never equal to a TraitListItem.
        if (obj.GetType() != typeof(TraitListItem)) return false;
        return Equals((TraitListItem)obj);
    }

    public override int GetHashCode()
    {
        return Trait?.GetHashCode() ?? 0;
    }

    #endregion

    #region Events

    private void OnTraitSaved(object? sender, TraitSavedEventArgs e)
    {
        // The match is by name, so saving a different Trait instance with the same name still
        // makes bindings re-read Trait.
        if (e.Trait is not null && e.Trait.Name == Trait.Name) OnPropertyChanged(nameof(Trait));
    }

    #endregion
}
