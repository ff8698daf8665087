/*
 * Acts as a routed screen request for the navigation relocation screen and links that screen's
 * lifecycle to its view model. Query parameters arrive through ApplyQueryAttributes, are
 * URL-decoded, and are passed on at once if a view model exists. They are also kept and replayed
 * when the screen appears, so a view model created later still receives them. Each lifecycle hook
 * forwards to the view model in a set order relative to the base class, and the view model can
 * cancel disappearing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

[ScreenMessage]
public class NavigationRelocationMessage : NavigationSetupMessage<NavigationRelocationViewModel>, IRoutableScreenRequest
{
    public string RouteName { get; } = "NavigationRelocation";
    public NavigationRelocationMessage(BuiltInNavigationService navigationService)
    {
        NavigationService = navigationService;
        Type = ScreenRequestType.Other;
    }

    public BuiltInNavigationService NavigationService { get; }

    /// <summary>
    /// Used only by Create. This path leaves NavigationService null and does not set Type.
    /// </summary>
    private NavigationRelocationMessage(Uri uri) : base(uri)
    {

    }

    public static NavigationRelocationMessage Create(Uri uri)
    {
        return new NavigationRelocationMessage(uri);
    }

    private NameValueCollection _query;
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        // Decodes each value, so "a%20b" and "a+b" are both stored as "a b". Keys come from a
        // dictionary, so each key yields exactly one entry.
        NameValueCollection collection = new NameValueCollection();
        foreach (KeyValuePair<string, string> parameter in parameters)
        {
            collection.Add(parameter.Key, WebUtility.UrlDecode(parameter.Value));
        }

        _query = collection;

        HandleQueryParameters(collection);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        // Replays the stored query after base.OnAppearing, so the view model receives it before
        // its own OnAppearing. A view model that existed when the parameters arrived gets them a
        // second time here.
        if (_query is not null)
        {
            ViewModel.HandleQueryParameters(_query);
        }
        // Cleared so that a reshow does not reapply old parameters.
        _query = null;
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // Runs the view model's handler before the base class, the reverse of the order used in
        // OnAppearing.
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
            // If the view model cancels, the method returns before the base handler, so base-class
            // disappearing logic is skipped for this attempt.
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
        // The view model can be null before the screen is shown. In that case only the base class
        // sees the parameters until OnAppearing replays them.
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
