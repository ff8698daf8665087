/*
 * Screen-change message for the list view. It is created either for the harvest context as a
 * replacing screen, or from a URI. ApplyQueryAttributes URL-decodes query parameters, forwards
 * them, and stores them until the screen next appears. Then they are handed to the view model and
 * cleared. Each lifecycle override forwards to ListViewViewModel. On appearing, the base step runs
 * first. On appeared, disappeared and disappearing, the view model goes first, and a cancel from
 * the view model while disappearing skips the base step.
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
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class ListViewMessage : ScreenChangeMessage<ListViewViewModel>, IRoutableScreenRequest
{
    public string RouteName { get; } = "ListView";
    
    /// <summary>
    /// Decoded query kept from ApplyQueryAttributes until the next OnAppearing, then set back to
    /// null.
    /// </summary>
    private NameValueCollection _query;
    
    public ListViewMessage() : base(MelbevoViewContext.Harvest)
    {
        Type = ScreenRequestType.Replace;
    }

    private ListViewMessage(Uri uri) : base(uri)
    {

    }

    public static ListViewMessage Create(Uri uri)
    {
        return new ListViewMessage(uri);
    }

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var values = new NameValueCollection();
        
        foreach (var pair in parameters)
        {
            // Each value is URL-decoded, e.g. "a%20b" becomes "a b". Keys are added unchanged.
            values.Add(pair.Key, WebUtility.UrlDecode(pair.Value));
        }

        _query = values;
        
        // Forwarded now as well; the stored copy is replayed to the view model when the screen
        // appears.
        HandleQueryParameters(values);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow)
                  .ConfigureAwait(false);

        if (_query != null)
        {
            ViewModel.HandleQueryParameters(_query);
        }

        // Cleared so a later reshow does not apply the same query again.
        _query = null;
        
        await ViewModel.OnAppearing(this)
                       .ConfigureAwait(false);
    }
    
    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await ViewModel.OnAppeared(this)
                       .ConfigureAwait(false);

        await base.OnAppeared(viewHost, viewModel, isReshow)
                  .ConfigureAwait(false);
    }
    
    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel != null)
        {
            await ViewModel.OnDisappeared(this)
                           .ConfigureAwait(false);
        }

        await base.OnDisappeared(viewHost)
                  .ConfigureAwait(false);
    }
    
    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
    {
        if (ViewModel != null)
        {
            await ViewModel.OnDisappearing(this,
                                           cancelEventArgs)
                           .ConfigureAwait(false);

            // If the view model sets Cancel, the base disappearing step is skipped and the screen
            // stays.
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }

        await base.OnDisappearing(viewHost,
                                  viewModel,
                                  isReshow,
                                  cancelEventArgs)
                  .ConfigureAwait(false);
    }
    
    protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
    {
        base.HandleQueryParameters(nameValueCollection);
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
}
