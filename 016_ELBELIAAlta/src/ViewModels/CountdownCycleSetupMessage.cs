/*
 * Carries the countdown and cycle setup screen's navigation request and relays its lifecycle
 * events to the screen's view model. ApplyQueryAttributes URL-decodes the incoming parameters into
 * a NameValueCollection. It passes them on at once and also keeps them in _query until the next
 * appearance. OnAppearing hands any pending query to the view model after the base call, then
 * clears it. Disappearing and disappeared notify the view model before the base class runs.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class CountdownCycleSetupMessage : ScreenChangeMessage<CountdownCycleSetupViewModel>, IRoutableScreenRequest
{
    /// <summary>
    /// Decoded parameters waiting for the next OnAppearing; null means none are pending.
    /// </summary>
    private NameValueCollection? _query;

    public string RouteName { get; } = "CountdownCycleSetup";

    public CountdownCycleSetupMessage()
        : base(MelbevoViewContext.Harvest)
    {
        Type = ScreenRequestType.Show;
    }

    private CountdownCycleSetupMessage(Uri uri)
        : base(uri)
    {
    }

    public static CountdownCycleSetupMessage Create(Uri uri) => new CountdownCycleSetupMessage(uri);

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        NameValueCollection nameValueCollection = new();

        foreach (var parameter in parameters)
        {
            // Only values are URL-decoded; keys are copied unchanged, and dictionary keys are
            // unique, so each name gets a single value.
            nameValueCollection.Add(parameter.Key, WebUtility.UrlDecode(parameter.Value));
        }

        _query = nameValueCollection;

        // A view model that already exists receives the parameters here and again from _query on
        // appearing.
        HandleQueryParameters(nameValueCollection);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        if (_query is not null)
        {
            ViewModel!.HandleQueryParameters(_query);
        }
        // Cleared so a later reshow does not apply the same parameters a second time.
        _query = null;
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }

    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await ViewModel!.OnAppeared(this).ConfigureAwait(false);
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

    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, System.ComponentModel.CancelEventArgs cancelEventArgs)
    {
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
            // When the view model sets Cancel, the base handler is skipped, so the disappearance
            // stops here.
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
