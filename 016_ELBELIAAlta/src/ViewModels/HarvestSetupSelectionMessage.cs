using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using ELBELIA.Alta.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf.ViewModels;
using IconButtonViewModel = ELBELIA.Alta.Setup.IconButtonViewModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Message used to facilitate the navigation to the <see cref="HarvestSetupSelectionViewModel"/>.
/// </summary>
[ScreenMessage]
public class HarvestSetupSelectionMessage : CollectionSetupMessage<HarvestSetupSelectionViewModel>,
    IRoutableScreenRequest
{
    /// <summary>Null backing store for attributes passed as query attributes.</summary>
    private NameValueCollection? _query;

    /// <summary>Fetches the buttons available for the wizard screen.</summary>
    public IReadOnlyList<IconButtonViewModel> Buttons => ViewModel?.Buttons ?? Array.Empty<IconButtonViewModel>();

    /// <inheritdoc />
    public string RouteName { get; } = "HarvestSetupSelection";

    /// <summary>
    /// Constructs the instance around the associated <paramref name="payload"/>.
    /// </summary>
    /// <param name="payload">Model data for what harvest setup is required.</param>
    public HarvestSetupSelectionMessage(HarvestSetupPayload payload)
        : base()
    {
        // Replace means the wizard takes the place of the current screen rather than being stacked
        // on top of it.
        Type = ScreenRequestType.Replace;
        Payload = payload;
    }

    /// <summary>User invoked the back action.</summary>
    public bool GoBack { get; set; }

    /// <summary>Model data for what harvest setup is required.</summary>
    public HarvestSetupPayload Payload { get; }

    /// <inheritdoc />
    protected override void OnSetViewModel(HarvestSetupSelectionViewModel value)
    {
        base.OnSetViewModel(value);
        // Buttons is read through the view model, so listeners must be told once a view model is
        // attached.
        OnPropertyChanged(nameof(Buttons));
    }

    /// <inheritdoc />
    private HarvestSetupSelectionMessage(Uri uri)
        : base(uri) { }

    /// <summary>Creates a new instance of the message by its route Uri.</summary>
    public static HarvestSetupSelectionMessage Create(Uri uri)
        => new(uri);

    /// <inheritdoc />
    public void ApplyQueryAttributes(IDictionary<string, string> parameters)
    {
        // Values arrive URL encoded; keys are stored as given.
        var decoded = new NameValueCollection();
        foreach (var value in parameters)
            decoded.Add(value.Key, WebUtility.UrlDecode(value.Value));

        _query = decoded;
        // The view model may not exist yet, so the decoded values are also kept in _query and
        // replayed when the screen appears.
        HandleQueryParameters(decoded);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

        if (_query is not null)
            ViewModel!.HandleQueryParameters(_query);

        // Cleared so that a later reshow does not apply the same parameters again.
        _query = null;

        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }

    /// <inheritdoc />
    protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        // The view model's appeared handler runs before the base one, so the wizard is started
        // before the base completes its appearance.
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
            // If the view model cancels, the base disappearing step is skipped so the screen
            // stays.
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
