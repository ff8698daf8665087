using DorneBex.DataSync;
using DorneBex.DataSync.Model;
using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta.Cloud;

/// <summary>
/// Tells the user when their role in a cloud project does not allow what they asked for.
/// </summary>
public static class PermissionsAccessNotification
{
    /// <summary>
    /// Null when the user holds the permissions; otherwise the error shown to the user.
    /// </summary>
    public static async Task<UserNotification?> CheckPermissionsAndNotifyIfNecessary(IProjectUser? user, Permissions permissions, string message)
    {
        if (user.HasPermission(permissions))
        {
            return null;
        }

        return await UserNotification.ShowError(message).ConfigureAwait(false);
    }
}
