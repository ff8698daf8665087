/*
 * Screen message that routes to an IdentifierFilterLegendViewModel in the Harvest view context. It
 * is built either from the view model or from a route URI through Create. Query parameters are
 * URL-decoded, passed on at once, and kept so they can be handed to the view model again the next
 * time it appears. The lifecycle overrides forward each navigation step to the view model: on
 * appearing and disappearing, base runs first, while on appeared the view model runs first.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Spatial;

/// <summary>
///     Implements a message obtaining a <see cref="IdentifierFilterLegendViewModel" />.
/// </summary>
[ScreenMessage]
public class IdentifierFilterSpatialLegendMessage : ScreenChangeMessage<IdentifierFilterLegendViewModel>,
                                                    IRoutableScreenRequest
{
    /// <summary>
    /// Decoded query held from ApplyQueryAttributes until the next OnAppearing; null when nothing
    /// is pending.
    /// </summary>
    private NameValueCollection? _query;

    public IdentifierFilterSpatialLegendMessage(IdentifierFilterLegendViewModel viewModel)
        : base(viewModel, MelbevoViewContext.Harvest)
    {
        Type = ScreenRequestType.Type;
    }

    private IdentifierFilterSpatialLegendMessage(Uri uri)
        : base(uri)
    {
    }

    /// <inheritdoc />
    public string RouteName { get; } = "IdentifierFilterSpatialLegend";

    /// <summary>
    ///     Creates a screen request message from the specified route request uri.
    /// </summary>
    /// <param name="uri">The route request.</param>
    public static IdentifierFilterSpatialLegendMessage Create(Uri uri)
    {
        return new IdentifierFilterSpatialLegendMessage(uri);
    }

    /// <inheritdoc />
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        // Each value is URL-decoded before it is stored, so an encoded space such as "%20" reaches
        // handlers as a plain space.
        var collection = new NameValueCollection();

        foreach (var kv in parameters)
        {
            collection.Add(kv.Key, WebUtility.UrlDecode(kv.Value));
        }

        _query = collection;
        HandleQueryParameters(collection);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAppearing(IViewNavigation viewHost,
                                                     IViewModel viewModel,
                                                     bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        // The query is applied once and then cleared, so a later reshow without new parameters
        // does not apply stale ones again.
        if (_query != null)
        {
            ViewModel.HandleQueryParameters(_query);
        }
        _query = null;

        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // Here the view model is notified before base, which is the reverse of the order used in
        // OnAppearing.
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel != null)
        {
            await ViewModel.OnDisappeared(this).ConfigureAwait(false);
        }

        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow,
                                                        CancelEventArgs cancelEventArgs)
    {
        // The view model can veto leaving by setting Cancel; base is then skipped, so the base
        // disappearing steps do not run.
        if (ViewModel != null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }

        await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        base.HandleQueryParameters(nameValueCollection);
        // The null-conditional call skips forwarding when no view model is attached.
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
