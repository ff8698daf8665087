/*
 * Defines the navigation message that opens the plugin-management screen at application level and
 * relays screen lifecycle events to its ManagePluginsViewModel. Query parameters arrive through
 * ApplyQueryAttributes, are URL-decoded, forwarded at once, and also held until the next
 * appearing, when they are passed to the view model again and discarded. Each lifecycle override
 * calls the view model and the base in a fixed order.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class ManagePluginsMessage : ScreenChangeMessage<ManagePluginsViewModel>, IRoutableScreenRequest
{
    public string RouteName { get; } = "ManagePlugins";

    public ManagePluginsMessage() : base(ViewContext.Application)
    {
        this.Type = ScreenRequestType.Application;
    }

    public ManagePluginsMessage(ManagePluginsViewModel viewModel) : base(viewModel, ViewContext.Application)
    {
        this.Type = ScreenRequestType.Application;
    }

    private ManagePluginsMessage(Uri uri) : base(uri)
    {
    }

    /// <summary>
    /// Decoded query waiting for the next OnAppearing; null means nothing is pending.
    /// </summary>
    private NameValueCollection? _query;

    public static ManagePluginsMessage Create(Uri uri)
    {
        return new ManagePluginsMessage(uri);
    }

    /// <summary>
    /// Values are URL-decoded but keys are not, so "a%20b" becomes "a b". A repeated key collects
    /// every value, because NameValueCollection.Add appends.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        NameValueCollection nameValueCollection = new NameValueCollection();
        foreach (var pair in parameters)
        {
            nameValueCollection.Add(pair.Key, WebUtility.UrlDecode(pair.Value));
        }

        this._query = nameValueCollection;
        this.HandleQueryParameters(nameValueCollection);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel? viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        if (this._query != null)
        {
            this.ViewModel.HandleQueryParameters(this._query);
        }
        // Cleared after use, so a later appearing with no new query does not replay the same
        // parameters.
        this._query = null;

        await this.ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel? viewModel, bool isReshow)
    {
        // The view model hears OnAppeared before the base, the reverse of OnAppearing, where the
        // base runs first.
        await this.ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (this.ViewModel != null)
        {
            await this.ViewModel.OnDisappeared(this).ConfigureAwait(false);
        }

        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel? viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
    {
        if (this.ViewModel != null)
        {
            await this.ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
            // If the view model sets Cancel, the method returns here and the base disappearing
            // step is skipped.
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
        // The null-conditional call lets this run while ViewModel is still null.
        this.ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
