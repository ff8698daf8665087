/*
 * Wraps a NavigationSpatialLegendViewModel in a routable screen message and passes screen
 * lifecycle events and route query parameters on to it. A message is built either from an existing
 * view model, as a user-interface request, or from a route Uri through Create. Query parameters
 * that arrive by route are decoded and passed on at once. They are also kept until the next
 * OnAppearing, which reapplies them to the view model before its own appearing step and then drops
 * them.
 */
using System.Collections.Specialized;
using System.Net;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Mvvm;
using System.ComponentModel;

namespace ELBELIA.Alta.ViewModels.Spatial;

[ScreenMessage]
public class NavigationSpatialLegendMessage : ScreenChangeMessage<NavigationSpatialLegendViewModel>,
    IRoutableScreenRequest
{
    private NameValueCollection? _query;

    public string RouteName => "NavigationSpatialLegend";

    public NavigationSpatialLegendMessage(NavigationSpatialLegendViewModel viewModel) : base(viewModel,
        MelbevoViewContext.Harvest)
    {
        Type = ScreenRequestType.UserInterface;
    }

    private NavigationSpatialLegendMessage(Uri uri) : base(uri)
    {
    }

    public static NavigationSpatialLegendMessage Create(Uri uri)
    {
        return new NavigationSpatialLegendMessage(uri);
    }

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        NameValueCollection nvc = new();
        foreach (KeyValuePair<string, string> kvp in parameters)
        {
            // Only values are URL-decoded; keys are kept as given, and a repeated key adds another
            // value under the same name instead of replacing it.
            nvc.Add(kvp.Key, WebUtility.UrlDecode(kvp.Value));
        }

        _query = nvc;
        HandleQueryParameters(nvc);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel? viewModel,
        bool isReshow)
    {
        // The base step runs first here, while in OnAppeared the view model runs first and the
        // base step after it.
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        // use the routing query if we have one before setting up the main window.
        if (_query is not null)
        {
            ViewModel.HandleQueryParameters(_query);
        }

        _query = null; // clear once we've used it so we don't keep reverting back to it.
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel? viewModel,
        bool isReshow)
    {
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

    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel? viewModel,
        bool isReshow, CancelEventArgs cancelEventArgs)
    {
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);

            // When the view model cancels, the base disappearing step is skipped, so the screen
            // stays.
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

        // The null-conditional call lets query handling run even when no view model is set.
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
