/*
 * Requests navigation to the identifier selection screen, carrying which identifier is being
 * changed and, afterwards, the one that was picked. It is built either from an identifier key or,
 * for route navigation, from a URI through Create. Route query parameters arrive through
 * ApplyQueryAttributes: they are URL-decoded, applied at once and stored. OnAppearing then replays
 * them to the view model and clears them. Each lifecycle override relays the appear or disappear
 * event to the view model.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;

using ELBELIA.Alta.Map;

using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class IdSelectorMessage : ScreenChangeMessage<IdSelectorViewModel>, IRoutableScreenRequest
{
    private NameValueCollection? _query;

    /// <summary>
    /// Route name this request reports through IRoutableScreenRequest.
    /// </summary>
    public string RouteName { get; } = "IdSelector";

    /// <summary>
    /// The view model compares idToChange with "ID1", "ID2" and "ID3"; any other value leaves its
    /// header and selection unset.
    /// </summary>
    public IdSelectorMessage(string idToChange)
        : base(MelbevoViewContext.Harvest)
    {
        IDToChange = idToChange;
        Type = ScreenRequestType.GoTo;
    }

    public string IDToChange { get; }
    /// <summary>
    /// Written by the view model's SelectAndHide through TryHide; Close hides without setting it.
    /// </summary>
    public Identifier SelectedId { get; set; }

    /// <summary>
    /// Route constructor used by Create; it leaves IDToChange unassigned.
    /// </summary>
    private IdSelectorMessage(Uri uri)
        : base(uri)
    {
    }

    public static IdSelectorMessage Create(Uri uri) => new IdSelectorMessage(uri);

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        NameValueCollection? values = new();

        foreach (KeyValuePair<string, string> pair in parameters)
        {
            // Each value is URL-decoded, so "a%20b" is stored as "a b".
            values.Add(pair.Key, WebUtility.UrlDecode(pair.Value));
        }

        _query = values;
        // Applied now and also kept in _query, because ViewModel may still be null; OnAppearing
        // re-applies it once the view model exists.
        HandleQueryParameters(values);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        // Runs after the base appearing step, so the stored query reaches the view model before
        // its own OnAppearing.
        if (_query is not null)
        {
            ViewModel.HandleQueryParameters(_query);
        }

        // Cleared so that a reshow does not apply the same query again.
        _query = null;
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // The view model is told before the base step, the reverse of OnAppearing's order.
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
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

            // A cancel from the view model returns early, so base disappearing does not run and
            // the screen stays.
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
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
