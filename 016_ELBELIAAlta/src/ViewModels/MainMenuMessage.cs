/*
 * Routes the main menu screen. It turns incoming query attributes into a URL-decoded
 * NameValueCollection and hands them to the screen's view model. The collection is handled at once
 * and also kept in _query, so OnAppearing can pass it to the view model once more and then drop
 * it. Each lifecycle override forwards to both the base class and MainMenuViewModel, in a fixed
 * order per hook. A view model can veto leaving the screen through the cancel flag.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Net;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public sealed class MainMenuMessage : ScreenChangeMessage<MainMenuViewModel>, IRoutableScreenRequest
{
    public MainMenuMessage(MainMenuViewModel viewModel) : base(viewModel, ViewContext.None)
    {
    }
    public MainMenuMessage() : base(ViewContext.None) { }

    /// <summary>
    /// Used only by Create, for navigation that starts from a URI rather than from a view model
    /// instance.
    /// </summary>
    private MainMenuMessage(Uri uri) : base(uri)
    {
    }

    public static MainMenuMessage Create(Uri uri) => new(uri);

    public string RouteName { get; } = "MainMenu";

    /// <summary>
    /// Only values are URL-decoded; keys are copied as given. For example, a value "a%20b" or "a+b"
    /// becomes "a b".
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var namedValueCollection = new NameValueCollection();

        foreach (var keyValuePair in parameters)
        {
            namedValueCollection.Add(keyValuePair.Key, WebUtility.UrlDecode(keyValuePair.Value));
        }

        // Kept until OnAppearing, because at this point ViewModel may not be set yet.
        _query = namedValueCollection;

        HandleQueryParameters(namedValueCollection);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        
        if (_query is not null)
            ViewModel.HandleQueryParameters(_query);
        
        // Cleared after one use, so a later reshow with no new attributes does not apply stale
        // parameters again.
        _query = null;

        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }
    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // On appearing the base runs first, but on appeared the view model runs before the base.
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel is not null)
            await ViewModel.OnDisappeared(this).ConfigureAwait(false);
        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }
    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow,
        CancelEventArgs cancelEventArgs)
    {
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
            // If the view model set Cancel, the base disappearing step is skipped, so the screen
            // stays.
            if (cancelEventArgs.Cancel) return;
        }
        
        await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
    }
    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        base.HandleQueryParameters(nameValueCollection);
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }

    private NameValueCollection _query;
}
