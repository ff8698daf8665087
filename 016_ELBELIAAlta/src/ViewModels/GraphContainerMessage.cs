/*
 * Routes to the graph container screen and passes its URL query parameters on to the view model.
 * ApplyQueryAttributes decodes the parameters and stores them. OnAppearing replays the stored copy
 * into the view model and then discards it. The appear and disappear overrides forward each event
 * to the view model, which can cancel disappearing and so stop the base handler.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class GraphContainerMessage : ScreenChangeMessage<GraphContainerViewModel>, IRoutableScreenRequest
{
    private NameValueCollection _query;

    public string RouteName { get; } = "GraphContainer";

    /// <summary>
    /// The parameterless form always targets the Harvest view context, while the URI form takes its
    /// target from the URI.
    /// </summary>
    public GraphContainerMessage() : base(MelbevoViewContext.Harvest)
    {
    }

    private GraphContainerMessage(Uri uri) : base(uri)
    {
    }

    public static GraphContainerMessage Create(Uri uri)
    {
        return new GraphContainerMessage(uri);
    }

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var query = new NameValueCollection();
        foreach (var pair in parameters)
        {
            // Decoded before storage, so the view model receives plain values.
            query.Add(pair.Key, WebUtility.UrlDecode(pair.Value));
        }

        // The copy is kept because ViewModel may be null when parameters arrive, and it is applied
        // in OnAppearing.
        _query = query;
        HandleQueryParameters(query);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        if (_query != null)
        {
            ViewModel.HandleQueryParameters(_query);
        }

        // Cleared after use so that a reshow does not reapply stale parameters.
        _query = null;
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel != null)
        {
            await ViewModel.OnDisappeared(this).ConfigureAwait(false);
        }

        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow,
        CancelEventArgs cancelEventArgs)
    {
        if (ViewModel != null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);

            // A cancel set by the view model keeps the screen open and skips the base handler.
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }

        await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
    }

    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        base.HandleQueryParameters(nameValueCollection);
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
