/*
 * Wraps a project user for the view layer, copying its email and marking the user as admin only
 * when its role is Owner or Manager.
 */
using DorneBex.DataSync.Model;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

public class UserPermissions: ViewModelBase
{
    public UserPermissions(IProjectUser projectUser)
    {
        ProjectUser = projectUser;
        Email = projectUser.Email;
        IsAdmin = projectUser.Role is DorneBex.DataSync.Role.Owner or DorneBex.DataSync.Role.Manager;
    }

    public string           Email { get; set; }
    public bool             IsAdmin { get; set; }
    public IProjectUser     ProjectUser { get; }

    /// <summary>
    /// Starts null, so "not yet set" stays distinct from true and false.
    /// </summary>
    public bool?            UserAdded { get; set; }
}
