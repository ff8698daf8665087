// Stands in for DorneBex.DataSync.Model.AuthenticatedProjectUser (the maker's data sync library): the signed-in account as a project user.
using DorneBex.Licensing.Model;

namespace DorneBex.DataSync.Model;

public class AuthenticatedProjectUser(UserAccount account, Role role)
    : ProjectUser(account.Id, account.FullName ?? account.Email, account.Email, role)
{
    public UserAccount Account { get; } = account;
}
