/*
 * Acts as a modal, routable screen request that wraps a HarvestNavigationSetupViewModel and passes
 * navigation lifecycle events and URL query parameters on to it. Query values are URL-decoded,
 * applied at once, and kept so they can be applied again one time when the screen appears. Header
 * and NextCommand read from the view model and raise change notifications when it is replaced.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

[ScreenMessage]
public class HarvestNavigationSetupMessage : NavigationSetupMessage<HarvestNavigationSetupViewModel>, ICollectionSetupSection, IRoutableScreenRequest
{
	public string RouteName { get; } = "HarvestNavigationSetup";

	/// <summary>
	/// Holds the decoded query until the next OnAppearing, which clears it, so a later reshow
	/// without new attributes does not reapply it.
	/// </summary>
	private NameValueCollection? _query;

	public HarvestNavigationSetupMessage() => Type = ScreenRequestType.ModalScreen;

	public string Header => ViewModel?.Title ?? string.Empty;

	public IAsyncRelayCommand? NextCommand => ViewModel?.OkCommand;

	protected override void OnSetViewModel(HarvestNavigationSetupViewModel? value)
	{
		base.OnSetViewModel(value);

		// Both properties are computed from ViewModel, so bindings must re-read them whenever the
		// view model changes.
		OnPropertyChanged(nameof(NextCommand));
		OnPropertyChanged(nameof(Header));
	}

	private HarvestNavigationSetupMessage(Uri uri) : base(uri) { }
	public static HarvestNavigationSetupMessage Create(Uri uri) => new(uri);
	public void ApplyQueryAttributes(IDictionary<string, string> parameters)
	{
		var query = new NameValueCollection();
		foreach (var pair in parameters)
			query.Add(pair.Key, WebUtility.UrlDecode(pair.Value));

		_query = query;

		HandleQueryParameters(query);
	}

	protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
	{
		await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

		// handle the parameters again on appearing for
		// multi-page setups
		if (_query is not null)
			ViewModel!.HandleQueryParameters(_query);
		_query = null;


		// The null-forgiving operator assumes a view model is set before appearing, whereas the
		// disappearing handlers check for null.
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
			await ViewModel.OnDisappeared(this).ConfigureAwait(false);

		await base.OnDisappeared(viewHost).ConfigureAwait(false);
	}
	protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
	{
		if (ViewModel is not null)
		{
			await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
			// When the view model sets Cancel, base disappearing handling is skipped entirely.
			if (cancelEventArgs.Cancel) return;
		}

		await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
	}

	protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
	{
		base.HandleQueryParameters(nameValueCollection);
		ViewModel?.HandleQueryParameters(nameValueCollection);
	}
}
