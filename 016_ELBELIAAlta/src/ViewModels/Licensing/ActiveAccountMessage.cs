using CommunityToolkit.Mvvm.Messaging;
using DorneBex.Licensing.Model;

namespace ELBELIA.Alta.ViewModels.Licensing;

/// <summary>
/// Tells every listener which account is signed in (null: no one).
/// </summary>
public sealed class ActiveAccountMessage(UserAccount? activeUserAccount)
{
    public UserAccount? ActiveUserAccount { get; } = activeUserAccount;

    public static void UpdateActiveAccount(UserAccount? account) => WeakReferenceMessenger.Default.Send(new ActiveAccountMessage(account));
}
