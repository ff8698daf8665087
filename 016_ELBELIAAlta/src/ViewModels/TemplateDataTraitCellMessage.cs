/*
 * Routes navigation to the trait cell screen under the name TemplateDataTraitCell and forwards its
 * lifecycle events to TemplateDataTraitCellViewModel. Incoming query attributes are URL-decoded,
 * handed on at once and kept until the screen appears, when they are replayed to the view model
 * and discarded. The view model runs after the base step on appearing and before it on appeared,
 * and it can cancel disappearing so the base step never runs.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public sealed class TemplateDataTraitCellMessage : ScreenChangeMessage<TemplateDataTraitCellViewModel>, IRoutableScreenRequest
{
    /// <summary>
    /// Decoded query waiting for the next OnAppearing; it is set to null there so later reshows
    /// skip it.
    /// </summary>
    private NameValueCollection? _query;

    public string RouteName { get; } = "TemplateDataTraitCell";

    /// <summary>
    /// Without arguments the message carries no view context; this form serves as a default
    /// message.
    /// </summary>
    public TemplateDataTraitCellMessage() : base(DorneBex.Mvvm.ViewContext.None)
    {
    }

    private TemplateDataTraitCellMessage(Uri uri) : base(uri)
    {
    }

    public static TemplateDataTraitCellMessage Create(Uri uri)
        => new TemplateDataTraitCellMessage(uri);

    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        var queryParameters = new NameValueCollection();
        foreach (var parameter in parameters)
        {
            // Values are URL-decoded before storing, so "a%2Bb" becomes "a+b"; keys are left
            // unchanged.
            queryParameters.Add(parameter.Key, WebUtility.UrlDecode(parameter.Value));
        }
        _query = queryParameters;
        // The view model may not exist yet, which the null-conditional call in
        // HandleQueryParameters allows, so OnAppearing replays the stored copy.
        HandleQueryParameters(queryParameters);
    }

    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        if (_query is not null)
        {
            ViewModel.HandleQueryParameters(_query);
        }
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
            // A cancel from the view model ends the method here, skipping the base disappearing
            // step.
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
