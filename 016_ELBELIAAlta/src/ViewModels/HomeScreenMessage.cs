/*
 * Navigates to the home screen view model in the application context and lets a route Uri carry
 * query parameters to it. Incoming query values are URL-decoded, passed on at once, and also held
 * until the next appearing, when the view model gets them and they are cleared. Each lifecycle
 * stage is forwarded to the view model. On appearing the base runs first; on appeared and
 * disappearing the view model runs first, and a view model that sets Cancel while disappearing
 * stops the base step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Message to initiate navigating to the home menu.
/// </summary>
[ScreenMessage]
public class HomeScreenMessage : ScreenChangeMessage<HomeScreenViewModel>, IRoutableScreenRequest
{
    /// <summary>Null backing store for attributes passed as query attributes.</summary>
    private NameValueCollection? _query;

    /// <summary>
    /// Constructs the instance.
    /// </summary>
    public HomeScreenMessage()
        : base(ViewContext.Application)
    {
        // Only this constructor sets NewInstance to false; instances built from a route Uri keep
        // whatever the base sets.
        NewInstance = false;
    }

    /// <inheritdoc />
    public string RouteName { get; } = "HomeScreen";

    /// <inheritdoc />
    private HomeScreenMessage(Uri uri)
        : base(uri) { }

    /// <summary>Creates a new instance of the message by its route Uri.</summary>
    public static HomeScreenMessage Create(Uri uri)
        => new(uri);

    /// <inheritdoc />
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var decoded = new NameValueCollection();
        // Each value is URL-decoded, so "a%20b" becomes "a b"; keys are added unchanged.
        foreach (var value in parameters)
            decoded.Add(value.Key, WebUtility.UrlDecode(value.Value));

        // Held because the view model may not be attached yet; OnAppearing hands it over.
        _query = decoded;
        HandleQueryParameters(decoded);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        // Parameters are applied once and then dropped, so a later reshow does not replay them.
        if (_query is not null)
            ViewModel!.HandleQueryParameters(_query);

        _query = null;

        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // The view model's OnAppeared runs before the base finishes the transition.
        await ViewModel!.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel is not null)
            await ViewModel!.OnDisappeared(this).ConfigureAwait(false);

        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow,
        CancelEventArgs cancelEventArgs)
    {
        if (ViewModel is not null)
        {
            await ViewModel!.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
            // A cancel from the view model returns early and skips the base disappearing step.
            if (cancelEventArgs.Cancel)
                return;
        }

        await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        base.HandleQueryParameters(nameValueCollection);
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
