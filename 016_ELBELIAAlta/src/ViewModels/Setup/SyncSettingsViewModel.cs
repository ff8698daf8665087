/*
 * Holds the cloud sync choice for a preferences page and tracks whether it differs from the value
 * last saved. Changing SelectedCloudSyncBehavior recomputes IsDirty and adds this item to, or
 * removes it from, the parent's dirty children. Save writes the choice to ISettings and makes it
 * the new baseline. Undo sets the baseline back, and that change clears the dirty state through
 * the same path. OnCreate seeds both values from the settings and then attaches the parent.
 */
using ELBELIA.Alta.Setup;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Setup;

[Injectable(InjectAs.Transient)]
public partial class SyncSettingsViewModel : ViewModelBase, IPreferenceSetupItem
{
    private readonly ISettings _settings;

    private bool _isDirty;
    private CloudSyncBehavior _savedSyncBehavior; // Store the last saved value

    public SyncSettingsViewModel(ISettings settings, ILoggerFactory loggerFactory) : base(loggerFactory)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        // SelectedCloudSyncBehavior keeps its default until OnCreate copies this value into it.
        _savedSyncBehavior = _settings.CloudSyncBehavior;
    }

    // Add property for CloudSyncBehavior
    [ObservableProperty] private CloudSyncBehavior _selectedCloudSyncBehavior;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so assigning the
    /// current value does not recompute the dirty state.
    /// </summary>
    partial void OnSelectedCloudSyncBehaviorChanged(CloudSyncBehavior value)
    {
        UpdateDirtyState();
    }

    #region IPreferenceSetupItem Members

    public bool IsDirty
    {
        get => _isDirty;
        private set => SetProperty(ref _isDirty, value);
    }

    public bool IsInvalid
    {
        // Every choice is accepted, so this item never reports itself invalid.
        get => false;
    }

    public IPersistableSetupList? Parent { get; private set; }
    ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

    public Task Save()
    {
        _settings.CloudSyncBehavior = SelectedCloudSyncBehavior;
        _settings.Save();
        // The new baseline is recorded after the write, so UpdateDirtyState then finds the two
        // values equal and removes this item from the parent's dirty children.
        _savedSyncBehavior = SelectedCloudSyncBehavior; // Update saved value

        UpdateDirtyState();
        return Task.CompletedTask;
    }

    public void Undo()
    {
        SelectedCloudSyncBehavior = _savedSyncBehavior; // Restore last saved value
    }

    public void OnCreate(IPersistableSetupList parent)
    {
        _savedSyncBehavior = _settings.CloudSyncBehavior; // Initialize saved value
        SelectedCloudSyncBehavior = _savedSyncBehavior;
        // Parent is set last, so the dirty check caused by the assignment above has no parent to
        // notify; it compares two equal values in any case.
        Parent = parent;
    }

    private void UpdateDirtyState()
    {
        IsDirty = SelectedCloudSyncBehavior != _savedSyncBehavior; // Compare with saved value

        if (IsDirty)
        {
            Parent?.AddDirtyChild(this);
        }
        else
        {
            Parent?.RemoveDirtyChild(this);
        }
    }

    #endregion
}
