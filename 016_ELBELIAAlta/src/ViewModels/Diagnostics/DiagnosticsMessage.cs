using ELBELIA.Alta.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Markup;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

[ScreenMessage()]
[Injectable(InjectAs.Transient)]
public class DiagnosticsMessage : ScreenChangeMessage<DiagnosticsViewModel>, IRoutableScreenRequest
{
    /// <summary>
    /// The query arrives before the view model may exist, so it is held here until OnAppearing and
    /// then cleared so it is not applied again on a reshow.
    /// </summary>
    private NameValueCollection _query;

    public string RouteName { get; } = "Diagnostics";

    //1.  constructor used when we are going to Show a specific request for this page.
    public DiagnosticsMessage(bool enableDiagnostics = true) : base(MelbevoViewContext.MainMenu)
    {
        this.EnableDiagnostics = enableDiagnostics;
        Type = ScreenRequestType.Show;
    }


    /// <summary>
    /// Default is true. If you want to disable the diagnostics screen from sending commands to the scale controller, set it to false before navigating
    /// to this view.
    /// </summary>
    public bool EnableDiagnostics { get; }


    //2. constructor used when receiving a route request
    private DiagnosticsMessage(Uri uri) : base(uri)
    {
    }

    public static DiagnosticsMessage Create(Uri uri)
    {
        return new DiagnosticsMessage(uri);
    }

    /// <summary>
    /// Receives the route query parameters and keeps their decoded values for the view.
    /// </summary>
    /// <param name="parameters">The query parameters with URL-encoded values.</param>
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var vals = new NameValueCollection();
        foreach (var kvp in parameters)
        {
            // Values are decoded once here; passing already-decoded values would decode them a
            // second time, so a literal plus or percent sign could change.
            vals.Add(kvp.Key, WebUtility.UrlDecode(kvp.Value));
        }
        _query = vals;

        // This handles the parameters straight away when a view model is already present; the copy
        // in _query is applied again in OnAppearing.
        this.HandleQueryParameters(vals);
    }

    #region Overrides

    /// <summary>
    /// 1. Called when the view is navigated to Before it is displayed, when the DataContext has been set.
    /// </summary>
    protected sealed override async Task OnAppearing(IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow)
    {
        // The base call runs first so ViewModel is in place before the stored query is passed to
        // it.
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        if (_query is not null)
        {
            ViewModel.HandleQueryParameters(_query);
        }
        _query = null;
        await ViewModel.OnAppearing(this).ConfigureAwait(false);
    }

    /// <summary>
    /// 2. Last step after the view is visible to the user and they can interact or has had it's Load Complete.
    /// </summary>
    protected sealed override async Task OnAppeared(IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow)
    {
        // The view model is told before the base handler, the reverse of the order used when
        // appearing.
        await ViewModel.OnAppeared(this).ConfigureAwait(false);
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
    }

    /// <summary>
    /// 3. Last occurrence, do whatever needs to happen last
    /// </summary>
    protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
    {
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappeared(this).ConfigureAwait(false);
        }
        await base.OnDisappeared(viewHost).ConfigureAwait(false);
    }

    /// <summary>
    /// 3. Called when the view is navigating away from, but before it is actually navigated away from. THIS IS NOT GUARANTEED TO BE THE LAST METHOD CALL!
    /// </summary>
    protected sealed override async Task OnDisappearing(IViewNavigation viewHost, DorneBex.Mvvm.ViewModel.IViewModel viewModel, bool isReshow, System.ComponentModel.CancelEventArgs cancelEventArgs)
    {
        if (ViewModel is not null)
        {
            await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
            // When the view model cancels, the base handler is skipped and the navigation away
            // does not go ahead.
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
        // ViewModel can still be null when a route request arrives before the screen is shown.
        ViewModel?.HandleQueryParameters(nameValueCollection);
    }
    #endregion
}
