/*
 * Lets a user with admin rights on a cloud map project edit who has access to it: invite users,
 * switch each between admin and regular roles, and revoke access. OnAppearing builds the editable
 * list from the message and starts background work that activates the map and checks the admin
 * permission, and OnAppeared awaits that work. The commands shown here only change the in-memory
 * list and _deletedUsers. SelectOk then sends the adds and role edits, and sends revocations only
 * if all of those succeeded. IsBusy and AccessRestricted together decide whether the OK command
 * can run.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Cloud;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Storage;
using DorneBex.Core;
using DorneBex.DataSync;
using DorneBex.DataSync.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// A view model for managing and selecting project user roles.
/// </summary>
/// <param name="projectManager">The project manager.</param>
/// <param name="accountManager">The account manager.</param>
/// <param name="cloudProjectManager">The cloud project manager.</param>
/// <param name="dispatcher">The dispatcher.</param>
/// <param name="logger">The logger.</param>
[Injectable(InjectAs.Transient)]
public partial class SelectProjectUserRolesViewModel(
    IMapProjectManager projectManager,
    IAccountManager accountManager,
    ICloudProjectManager cloudProjectManager,
    IAsyncDispatcher dispatcher,
    ILogger<SelectProjectUserRolesViewModel> logger)
    : ScreenViewModel<SelectProjectUserRolesMessage>(logger)
{
    /// <summary>
    /// Users removed from the list who already existed on the server and still need revoking.
    /// Entries are removed one by one as each revocation succeeds, so a retry only revokes the ones
    /// that failed.
    /// </summary>
    private readonly List<UserPermissions> _deletedUsers = [];
    private readonly IAccountManager _accountManager = accountManager.ThrowIfNull();
    private readonly ICloudProjectManager _cloudProjectManager = cloudProjectManager.ThrowIfNull();
    private readonly IAsyncDispatcher _dispatcher = dispatcher.ThrowIfNull();
    private readonly IMapProjectManager _projectManager = projectManager.ThrowIfNull();
    /// <summary>
    /// Starts as true so OK stays disabled until UpdateCurrentAccess confirms the admin permission.
    /// </summary>
    private bool _accessRestricted = true;
    /// <summary>
    /// Work started in OnAppearing. OnAppeared takes it and clears the field so it is awaited only
    /// once.
    /// </summary>
    private Task? _appearingTask;
    [ObservableProperty]
    private bool _isBusy;
    private ObservableCollection<UserPermissions> _projectUserPermissions = [];
    /// <summary>
    /// True when the storage info is not CloudStorageInfo. It decides whether SelectOk offers to
    /// delete the local copy and whether it resyncs the user table afterwards.
    /// </summary>
    private bool _projectHasLocalCopy;
    private bool _showEditOptions = true;

    /// <summary>
    /// Gets a value indicating whether access to the action was restricted (ie no permissions).
    /// </summary>
    public bool AccessRestricted
    {
        get => _accessRestricted;
        private set
        {
            // CanSelectOk reads this value, so the OK command's enabled state must be re-evaluated
            // on every change.
            SetProperty(ref _accessRestricted, value);
            SelectOkCommand.InvalidateCanExecute();
        }
    }

    /// <summary>
    /// Gets the collection of users that have access to this project.
    /// </summary>
    public ObservableCollection<UserPermissions> ProjectUserPermissions
    {
        get => _projectUserPermissions;
        private set => SetProperty(ref _projectUserPermissions, value);
    }

    /// <summary>
    /// Gets a value indicating whether to show edit options.
    /// </summary>
    public bool ShowEditOptions
    {
        get => _showEditOptions;
        private set => SetProperty(ref _showEditOptions, value);
    }

    partial void OnIsBusyChanged(bool value)
    {
        // CanSelectOk also depends on IsBusy, so the command is refreshed here as well.
        SelectOkCommand.InvalidateCanExecute();
    }

    /// <inheritdoc />
    public override async Task OnAppearing(SelectProjectUserRolesMessage message)
    {
        // Drops users whose role is None or whose email is empty, then sorts by email. UserAdded
        // is true only when Id is non-empty and differs from Email (Id "abc", Email "a@x" gives
        // true). If Id is empty or equals the email, UserAdded is false and SelectOk will call
        // AddUserToProject for that user.
        ProjectUserPermissions = new ObservableCollection<UserPermissions>(message.ProjectUsers
            .Where(u => u.Role != Role.None && !string.IsNullOrEmpty(u.Email))
            .Select(x => new UserPermissions(x)
            {
                UserAdded = !string.IsNullOrEmpty(x.Id) && x.Id != x.Email
            })
            .OrderBy(x => x.Email));
        await base.OnAppearing(message).ConfigureAwait(false);
        _projectHasLocalCopy = message.StorageInfo is not CloudStorageInfo;
        // Activation and the permission check run on a background task so appearing is not held
        // up. The task is kept for OnAppeared to await.
        _appearingTask = Task.Run(async () =>
        {
            try
            {
                IsBusy = true;
                // Activation has its own try block, so a failure there is logged and shown but the
                // permission check below still runs.
                try
                {
                    await _projectManager.ActivateMap(new MapProjectIdentifier(message.StorageInfo.Name, message.StorageInfo.ProjectId), SubMapIdentifier.None);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to set the active project");
                    await ToastNotification.ShowError(Properties.Resource.MapProjectManager_The_map_project_could_not_be_opened);
                }

                try
                {
                    await UpdateCurrentAccess();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to verify permissions");
                    await ToastNotification.ShowError(Properties.Resource.SelectProjectUserRolesViewModel_Permissions_could_not_be_verified_to_enable_managing_users);
                }
            }
            finally
            {
                // IsBusy is always reset, even after failures, so the OK command can become
                // enabled again.
                IsBusy = false;
            }
        });
    }

    /// <inheritdoc />
    public override async Task OnAppeared(SelectProjectUserRolesMessage message)
    {
        await base.OnAppeared(message).ConfigureAwait(false);
        // The task is copied and the field cleared before awaiting, so an exception from it is
        // logged and reported once here.
        var appearingTask = _appearingTask;
        _appearingTask = null;
        if (appearingTask is not null)
        {
            try
            {
                await appearingTask.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Task queued in OnAppearing failed");
                await ToastNotification.ShowError(Properties.Resource.ViewModel_Something_went_wrong_when_loading_the_view);
            }
        }
    }

    /// <summary>
    /// Any storage that is not cloud storage leaves the screen restricted. For cloud storage, the
    /// cached current user is checked first, then the user table is synced, then the permission is
    /// checked again against the possibly refreshed CurrentUser. The final value is restricted
    /// whenever that check returns a notification.
    /// </summary>
    private async Task UpdateCurrentAccess()
    {
        var geoStorage = _projectManager.MapAccess.Storage;
        if (geoStorage is not ICloudMapStorage cloudStorage)
        {
            AccessRestricted = true;
            return;
        }

        var currentUser = cloudStorage.CurrentUser;
        AccessRestricted = currentUser is null || !currentUser.HasPermission(Permissions.Admin);

        Logger.LogDebug("Synchronizing user table to make sure user permissions are up to date");
        try
        {
            // A sync failure is only logged, so the check below falls back to the user data
            // already held.
            await cloudStorage.SyncUserTable(CancellationToken.None);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to update user table");
        }

        // CurrentUser is read again here rather than reusing currentUser, so permission changes
        // picked up by the sync take effect.
        var permissionsNotification = await PermissionsAccessNotification.CheckPermissionsAndNotifyIfNecessary(
            cloudStorage.CurrentUser, Permissions.Admin, Properties.Resource.SelectProjectUserRolesViewModel_Your_account_does_not_have_the_necessary_permissions_to_manage_users);
        AccessRestricted = permissionsNotification is not null;
    }


    [RelayCommand]
    private Task ShowRolesHelp()
    {
        var message = new RolesHelpMessage();
        return message.Show();
    }

    [RelayCommand]
    private async Task ShowInvite()
    {
        // Restricted users get an error and the invite screen does not open. Otherwise the users
        // picked there are merged in after it is hidden.
        if (AccessRestricted)
        {
            await UserNotification.ShowError(Properties.Resource.SelectProjectUserRolesViewModel_You_have_not_been_granted_access_to_make_changes_to_this_project_);
            return;
        }
        var message = new InviteUsersToProjectMessage(Message.StorageInfo);
     message.AfterHidden(async m => await OnInviteUsersHidden(m));
        await message.Show();
    }

    private async Task OnInviteUsersHidden(InviteUsersToProjectMessage arg)
    {
        // Expects unique emails in the list, because ToDictionary throws on a duplicate key. The
        // lookup skips invitees who are already listed.
        var users = ProjectUserPermissions.ToDictionary(x => x.Email);
        // The observable collection is changed inside the dispatcher call.
        await _dispatcher.InvokeAsync(() =>
        {
            foreach (var user in arg.SelectedUsers)
            {
                if (!users.ContainsKey(user.Email))
                {
                    // New invitees start as admins with UserAdded unset, so SelectOk sends them
                    // through AddUserToProject.
                    ProjectUserPermissions.Add(new UserPermissions(user) { IsAdmin = true });
                }
                else
                {
                    Logger.LogDebug("{Email} was already added to the project", user.Email);
                }
            }
            return Task.CompletedTask;
        });
    }

    [RelayCommand]
    private async Task ConfirmDeleteUser(UserPermissions arg)
    {
        // Without permission the error is shown and the whole screen is hidden, not just this
        // action.
        if (AccessRestricted)
        {
            await UserNotification.ShowError(Properties.Resource.SelectProjectUserRolesViewModel_Your_account_does_not_have_the_necessary_permissions_to_manage_users);
            await Message.Hide();
            return;
        }

        // The last remaining user can never be removed.
        if (ProjectUserPermissions.Count == 1)
        {
            await UserNotification.ShowWarning(Properties.Resource.SelectProjectUserRolesViewModel_At_least_1_user_must_remain_assigned_to_the_map_project);
            return;
        }

        // The Revoke action's callback sets this flag. The method waits for the blocking
        // notification before checking it, so Cancel leaves the list unchanged.
        bool confirmRevoke = false;
        var result = await BlockingUserNotification.ShowWarning(string.Format(CultureInfo.CurrentCulture, Properties.Resource.SelectProjectUserRolesViewModel_Are_you_sure_you_want_to_remove_map_project_access_for__0_, arg.Email),
            actions:
            [
                NotificationAction.ForAction(() =>
                {
                    confirmRevoke = true;
                }, Properties.Resource.SelectProjectUserRolesViewModel_Revoke_Access),
                NotificationAction.NoOp(Properties.Resource.Cancel)
            ]);
        await result;

        if (confirmRevoke)
        {
            // Removing an owner is only allowed while the list still contains at least one admin.
            // This check runs before the owner is removed.
            if (arg.ProjectUser.Role == Role.Owner)
            {
                if (!ProjectUserPermissions.Any(u => u.IsAdmin))
                {
                    await UserNotification.ShowWarning(Properties.Resource.SelectProjectUserRolesViewModel_At_least_1_user_user_must_be_assigned_as_an_administrator_for_the_map_project);
                    return;
                }
            }

            ProjectUserPermissions.Remove(arg);
            // Only users that exist on the server need a revocation call. Invitees that were never
            // added are simply dropped from the list.
            if (arg.UserAdded == true)
            {
                _deletedUsers.Add(arg);
            }
        }
    }

    private bool CanSelectOk()
    {
        return !IsBusy && !AccessRestricted;
    }

    /// <summary>
    /// Handler called when the select ok command is clicked.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSelectOk))]
    private async Task SelectOk()
    {
        // Checked again because the command can also run from the retry action without going
        // through CanExecute.
        if (AccessRestricted)
        {
            await UserNotification.ShowError(Properties.Resource.SelectProjectUserRolesViewModel_Your_account_does_not_have_the_necessary_permissions_to_manage_users);
            await Message.Hide();
            return;
        }

        // At least one listed user must be an admin before anything is sent.
        if (!ProjectUserPermissions.Any(u => u.IsAdmin))
        {
            await UserNotification.ShowWarning(Properties.Resource.SelectProjectUserRolesViewModel_At_least_1_user_user_must_be_assigned_as_an_administrator_for_the_map_project);
            return;
        }

        var userRemovedThemselves = false;
        var currentUser = _accountManager.ActiveAccount;
        // The user removed themselves if the active account's email matches a pending revocation.
        // This later controls the local-copy prompt and skips the background resync.
        if (_deletedUsers.Any(x => x.Email == currentUser?.Email))
        {
            userRemovedThemselves = true;
        }

        var progressMessage = new ProgressMessage();
        progressMessage.UpdateStatusWithEllipsis(Properties.Resource.SelectProjectUserRolesViewModel_Updating_user_permissions);
        await progressMessage.Show().ConfigureAwait(false);

        Exception? error = null;
        var users = ProjectUserPermissions.ToList();
        var storageInfo = (_projectManager.MapAccess.Storage as ICloudMapStorage)?.StorageInfo;
        // Moves the entry whose Id matches the storage's UserId toward the end, so changes to
        // other users are sent while the current user's own role is still unchanged. All other
        // users are ordered by ordinal email comparison.
        users.Sort((u1, u2) =>
        {
            if (u1.ProjectUser.Id == storageInfo?.UserId && !u1.IsAdmin) return 1;
            if (u2.ProjectUser.Id == storageInfo?.UserId) return -1;
            return string.Compare(u1.Email, u2.Email, StringComparison.Ordinal);
        });
        foreach (var user in users)
        {
            try
            {
                // Users not yet on the server are added with the Admin or Editor label, chosen
                // from IsAdmin, and are marked as added only when the call succeeds.
                if (user.UserAdded != true)
                {
                    await _cloudProjectManager.AddUserToProject(Message.StorageInfo.ProjectId, user.Email!, user.IsAdmin ? Properties.Resource.Admin : Properties.Resource.Editor);
                    user.UserAdded = true;
                }
                else
                {
                    // An owner who is still an admin is skipped so the owner role is kept. An
                    // owner who was unticked is edited down to User like anyone else.
                    if (user.ProjectUser.Role == Role.Owner)
                    {
                        if (user.IsAdmin)
                        {
                            // No change
                            Logger.LogDebug("Keeping the owner designation for {Email}", user.Email);
                            continue;
                        }
                        Logger.LogWarning("Changing owner designation for project user {Email}", user.Email);
                    }
                    await _cloudProjectManager.EditUserRole(new EditProjectUserRoleRequest(Message.StorageInfo.ProjectId, user.ProjectUser.Id!, user.IsAdmin ? Role.Admin : Role.User));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to add/edit project user");
                // Clearing UserAdded puts the user in the failure summary. On retry it also sends
                // them through AddUserToProject instead of EditUserRole.
                user.UserAdded = false;
                error ??= ex;
            }
        }

        // Revocations are sent only when every add and edit succeeded. Otherwise they stay pending
        // in _deletedUsers.
        if (error is null)
        {
            // Loops over a copy because successful revocations are removed from the list during
            // the loop.
            foreach (var user in _deletedUsers.ToArray())
            {
                try
                {
                    await _cloudProjectManager.RevokeUserFromProject(Message.StorageInfo.ProjectId, user.ProjectUser.Id!);
                    _deletedUsers.Remove(user);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to revoke project user access");
                    error ??= ex;
                }
            }

            if (error is null)
            {
                // Total success - all users were removed
                _deletedUsers.Clear();
            }
        }

        await progressMessage.Hide();

        // Success requires every listed user to be on the server and no error from either phase.
        // The map is deactivated before any further prompts.
        if (ProjectUserPermissions.All(x => x.UserAdded == true) && error is null)
        {
            await _projectManager.DeactivateMap();

            // Deleting the local copy is offered only when the user removed themselves and a local
            // copy exists. Keeping it is the no-op choice.
            if (userRemovedThemselves && _projectHasLocalCopy)
            {
                bool confirmProjectDeletion = false;
                var result = await BlockingUserNotification.ShowWarning(Properties.Resource.SelectProjectUserRolesViewModel_You_have_removed_yourself_from_this_project,
                    actions:
                    [
                        NotificationAction.ForAction(() =>
                        {
                            confirmProjectDeletion = true;
                        }, Properties.Resource.Delete_Local_Copy),
                        NotificationAction.NoOp(Properties.Resource.SelectProjectUserRolesViewModel_Retain_Local_Copy)
                    ]).ConfigureAwait(true);
                await result;

                if (confirmProjectDeletion)
                {
                    await _projectManager.DeleteMap(new MapProjectIdentifier(Message.StorageInfo.Name, Message.StorageInfo.ProjectId));
                }
            }

            await UserNotification.ShowSuccess(Properties.Resource.SelectProjectUserRolesViewModel_Successfully_updated_project_user_access,
                actions: [NotificationAction.ForAction(Completed, Properties.Resource.Ok)]);

            // The user table resync is started without waiting for it, and SafeFireAndForget
            // handles any exception it throws. It is skipped when the user removed themselves or
            // there is no local copy.
            Task.Run(async () =>
            {
                if (userRemovedThemselves || !_projectHasLocalCopy)
                {
                    return;
                }
                Logger.LogDebug("Synchronizing user table");
                await ((_projectManager.MapAccess.Storage as ICloudMapStorage)?.SyncUserTable(CancellationToken.None) ?? Task.CompletedTask);
            }).SafeFireAndForget();
        }
        else
        {
            // Builds the log text from the emails not on the server, then a space, then the
            // pending revocations, for example "a@x,b@x c@x". Trim removes the leading space when
            // only revocations failed.
            string failedUsers = string.Join(",", ProjectUserPermissions.Where(x => x.UserAdded != true).Select(x => x.Email));
            if (_deletedUsers.Count > 0)
            {
                failedUsers += " " + string.Join(",", _deletedUsers.Select(x => x.Email));
                failedUsers = failedUsers.Trim();
            }
            Logger.LogError("Failed to edit some users: {FailedUsers}", failedUsers);
            // Retry runs SelectOk again over the whole list. Users already on the server get
            // EditUserRole again, and only the ones that failed are re-added.
            await UserNotification.ShowError(Properties.Resource.SelectProjectUserRolesViewModel_The_changes_were_not_successfully_completed__Verify_that_a_valid_internet_connection_is_available_and_retry, actions:
            [
                NotificationAction.ForAction(SelectOk, Properties.Resource.retry),
                NotificationAction.ForAction(Completed, Properties.Resource.Cancel)
            ]);
        }
    }

    [RelayCommand]
    private async Task Cancel()
    {
        // Warns before closing if any listed user was never added on the server. Confirming closes
        // the screen, and those users are not sent.
        if (ProjectUserPermissions.Any(p => p.UserAdded != true))
        {
            await UserNotification.ShowWarning(Properties.Resource.SelectProjectUserRolesViewModel_Users_haven_t_been_invited_yet__Are_you_sure_you_want_to_cancel_,
                actions:
                [
                    NotificationAction.ForAction(Completed, Properties.Resource.Yes),
                    NotificationAction.NoOp(Properties.Resource.No)
                ]);
        }
        else
        {
            await Completed();
        }
    }

    /// <summary>
    /// HasCompleted is set on the message before it is hidden.
    /// </summary>
    private async Task Completed()
    {
        Message.HasCompleted = true;
        await Message.TryHide().ConfigureAwait(false);
    }
}
