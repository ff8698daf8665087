/*
 * Wraps a cloud user as a clickable icon-button item that also exposes it as user data and as a
 * project user with the fixed User role. Clicking passes the item itself to the callback given at
 * construction. The email-only constructor builds an external entry from a resource string and
 * that email.
 */
using System;
using DorneBex.DataSync;
using DorneBex.DataSync.Model;
using DorneBex.Wpf.ViewModels;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Properties;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

public class CloudUserItem(CloudUser user, 
                     Action<IconButtonViewModel> action, 
                     ILoggerFactory loggerFactory) : IconButtonViewModel(loggerFactory), IUintaData, IProjectUser
{
    private readonly Action<IconButtonViewModel> _action = action;

    public CloudUserItem(string email, 
                         Action<IconButtonViewModel> action, 
                         ILoggerFactory loggerFactory) : this(new CloudUser(Resource.CloudUserItem_External_User, email), action, loggerFactory)
    {
        IsExternal = true;
    }
    
    public CloudUser User { get; init; } = user;

    public bool IsExternal { get; init; } = false;
    
    /// <summary>
    /// Id and Email both come from the user's email, so two items for the same address share an Id.
    /// </summary>
    public string Id => User.Email;
    
    public UintaDataType EntityType => UintaDataType.User;

    public string Email => User.Email;

    public string Name => User.DisplayName;
    
    public Role Role => Role.User;
    
    protected override System.Threading.Tasks.Task OnClick()
    {
        _action(this);
        return System.Threading.Tasks.Task.CompletedTask;
    }
}
