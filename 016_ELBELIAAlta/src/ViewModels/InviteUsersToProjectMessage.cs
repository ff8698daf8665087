/*
 * Requests the screen for inviting users to one project. It carries the project's local storage
 * info and, once the screen closes, the users chosen. Project ID, name and subscription ID are
 * read through from StorageInfo rather than stored separately. Besides the direct constructor,
 * Create builds the message from a URI for route navigation. Route query parameters then arrive
 * through ApplyQueryAttributes, are URL-decoded, applied at once and kept until OnAppearing
 * replays them to the view model. Each lifecycle override relays the appear or disappear event to
 * the view model. A Cancel set during disappearing stops the base step.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;

using ELBELIA.Alta.Storage.DataSync;

using DorneBex.Core;
using DorneBex.DataSync;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class InviteUsersToProjectMessage
    : ScreenChangeMessage<InviteUsersToProjectViewModel>,
      IRoutableScreenRequest
{
    /// <summary>
    /// Pending decoded query, cleared after OnAppearing replays it so that a reshow does not apply
    /// it twice.
    /// </summary>
    private NameValueCollection? _query;

    public string RouteName { get; } = "InviteUsersToProject";

    /// <summary>
    /// SelectedUsers starts as an empty list, so on this path it reads empty rather than null when
    /// nothing is chosen.
    /// </summary>
    public InviteUsersToProjectMessage(LocalStorageInfo storageInfo)
        : base(ViewContext.None)
    {
        Type = ScreenRequestType.GoTo;
        StorageInfo = storageInfo;
        SelectedUsers = [];
    }

    public LocalStorageInfo StorageInfo { get; }

    /// <summary>
    /// The ID of the project for which users are being invited.
    /// </summary>
    public string ProjectId => StorageInfo.ProjectId;
    /// <summary>
    /// The name of the project for which users are being invited.
    /// </summary>
    public string ProjectName => StorageInfo.Name;
    /// <summary>
    /// The ID of the subscription the project belongs to.
    /// </summary>
    public string SubscriptionId => StorageInfo.SubscriptionId;

    /// <summary>
    /// The users that were selected; empty if no selection was made.
    /// </summary>
    public IReadOnlyList<CloudUserItem> SelectedUsers { get; set; }

    /// <summary>
    /// Route constructor used by Create; it leaves StorageInfo and SelectedUsers unassigned.
    /// </summary>
    private InviteUsersToProjectMessage(Uri uri)
        : base(uri)
    {
    }

    public static InviteUsersToProjectMessage Create(Uri uri) => new InviteUsersToProjectMessage(uri);

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        NameValueCollection? values = new();

        foreach (KeyValuePair<string, string> pair in parameters)
        {
            // Each value is URL-decoded before it is stored.
            values.Add(pair.Key, WebUtility.UrlDecode(pair.Value));
        }

        _query = values;
        // Applied now and kept in _query, since ViewModel may not exist yet.
        HandleQueryParameters(values);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        // The base appearing step runs first, then the stored query reaches the view model before
        // its own OnAppearing.
        if (_query is not null)
        {
            ViewModel.HandleQueryParameters(_query);
        }

        _query = null;
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // The view model is notified before the base appeared step.
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        // Guarded because ViewModel can be null here; the base step still runs.
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappeared(this).ConfigureAwait(false);
        }

        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
    {
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);

            // A cancel set by the view model returns early, skipping base disappearing.
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }

        await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
    }

    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        // Be sure to call the base class when handling query parameters.
        base.HandleQueryParameters(nameValueCollection);
        // Null-conditional because this can run before a view model is attached.
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
