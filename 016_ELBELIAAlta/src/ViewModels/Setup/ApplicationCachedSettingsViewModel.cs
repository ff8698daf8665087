/*
 * Lets the user erase all cached application settings and then restarts the program. ClearSettings
 * posts a warning whose Yes action runs ConfirmClearSettingsCommand and whose No action runs
 * CancelCommand, which does nothing. Confirming resets the settings and posts a success notice
 * whose Ok action restarts the application. The item never reports itself dirty or invalid, so
 * Save and Undo have nothing to do.
 */
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Setup;
using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Properties;

using DorneBex.Core;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;

using MaterialDesignThemes.Wpf;

using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.ViewModels.Setup;

[Injectable(InjectAs.Transient)]
public sealed partial class ApplicationCachedSettingsViewModel : ViewModelBase, IPreferenceSetupItem, IParentedSettingPanelItem
{
    public bool IsDirty => false;
    public bool IsInvalid => false;
    public IPersistableSetupList? Parent { get; private set; }
    ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

    [RelayCommand]
    private void Cancel() { }

    [RelayCommand]
    private void ClearSettings()
    {
        UserNotificationPost.SendWarning(Resource.ApplicationCachedSettingsViewModel_ClearSettings_This_will_erase_all_cached_application_settings_and_reset_them_to_defaults__Do_you_want_to_continue_,
        Resource.HarvestViewModel_HandleNotifications_Are_you_sure_, [
            NotificationAction.ForCommand(ConfirmClearSettingsCommand, Resource.Yes, true),
            NotificationAction.ForCommand(CancelCommand, Resource.No, true)
        ]);
    }

    [RelayCommand]
    private void ConfirmClearSettings()
    {
        // Reset restores the default values and Save writes them out, so the cleared settings are
        // what the restarted program reads.
        Settings.Default.Reset();
        Settings.Default.Save();
        UserNotificationPost.SendSuccess(Resource.ApplicationCachedSettingsViewModel_ClearSettings_Settings_cleared___Melbevo_will_now_restart,
        Resource.Settings_Cleared, [
            NotificationAction.ForAction(RestartApplication, Resource.Ok, true)
        ]);
    }

    public  void OnCreate(IPersistableSetupList parent)
        => Parent = parent;

    private async Task RestartApplication()
    {
        // Shutdown listeners are told first, then WPF is shut down and Restart starts a new
        // instance.
        ShutdownService.NotifyShutdown();

        System.Windows.Application.Current.Shutdown();
        System.Windows.Forms.Application.Restart();
    }

    public Task Save() => Task.CompletedTask;

    public void Undo() { }
}
