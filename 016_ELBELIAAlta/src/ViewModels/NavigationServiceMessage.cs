/*
 * Screen message that hosts the navigation service selector view model and forwards each view
 * lifecycle step to it. Route query parameters are URL-decoded and kept until the screen appears.
 * They are then handed to the view model before its own OnAppearing runs, and cleared so a reshow
 * does not apply them again.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using ELBELIA.Alta.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

[ScreenMessage]
public class NavigationServiceMessage : CollectionSetupMessage<NavigationServiceSelectorViewModel>, IRoutableScreenRequest
{
	/// <summary>
	/// Holds decoded parameters between ApplyQueryAttributes and the next OnAppearing.
	/// </summary>
	private NameValueCollection? _query;
	public string RouteName { get; } = "NavigationService";

	public NavigationServiceMessage()
	{
	}

	public NavigationOptionViewModel? SelectedService { get; set; }

	public bool Closed => false;
	/// <summary>
	/// Requires SelectedService to be set, because the null-forgiving access dereferences it
	/// directly.
	/// </summary>
	public INavigationServiceProvider? Service => SelectedService!.Service;

	private NavigationServiceMessage(Uri uri)
		: base(uri)
	{
	}

	public static NavigationServiceMessage Create(Uri uri)
	{
		return new NavigationServiceMessage(uri);
	}

	/// <summary>
	/// Parameters are handled at once and also stored. If ViewModel already exists, it can receive
	/// the same values again on appearing.
	/// </summary>
	public void ApplyQueryAttributes(IDictionary<string, string> parameters)
	{
		var nameValueCollection = new NameValueCollection();
		foreach (var parameter in parameters)
		{
			nameValueCollection.Add(parameter.Key, WebUtility.UrlDecode(parameter.Value));
		}

		_query = nameValueCollection;
		HandleQueryParameters(nameValueCollection);
	}

	/// <summary>
	/// The base runs first, then the stored query, then the view model's own OnAppearing.
	/// </summary>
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

	/// <summary>
	/// This is the reverse of the appearing order: the view model is notified before the base.
	/// </summary>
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

	/// <summary>
	/// If the view model sets Cancel, the base step is skipped and disappearing stops there.
	/// </summary>
	protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel,
		bool isReshow,
		CancelEventArgs cancelEventArgs)
	{
		if (ViewModel is not null)
		{
			await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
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
		// ViewModel may still be null before the screen first appears.
		ViewModel?.HandleQueryParameters(nameValueCollection);
	}
}
