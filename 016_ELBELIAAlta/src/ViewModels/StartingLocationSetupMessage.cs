/*
 * Routes navigation to the starting-location setup screen and passes lifecycle events and query
 * parameters on to its view model. Route parameters are URL-decoded, applied to the base and to
 * the view model at once if it exists, and kept so they can be applied again when the screen
 * appears. The stored copy is then cleared. On appearing the base runs before the view model, on
 * appeared the view model runs first, and on disappearing the view model can cancel before the
 * base step runs.
 */
#nullable enable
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

[ScreenMessage]
public sealed class StartingLocationSetupMessage : ScreenChangeMessage<StartingLocationSetupViewModel>, IRoutableScreenRequest
{
	private NameValueCollection? _query;

	public string RouteName { get; } = "StartingLocationSetup";

	public StartingLocationSetupMessage() : base(ViewContext.None)
	{ }

	public StartingLocationSetupMessage(StartingLocationSetupViewModel viewModel) : base(viewModel, ViewContext.None)
	{ }

	private StartingLocationSetupMessage(Uri uri) : base(uri)
	{ }

	public static StartingLocationSetupMessage Create(Uri uri)
	{
		return new StartingLocationSetupMessage(uri);
	}

	public void ApplyQueryAttributes(IDictionary<string, string> parameters)
	{
		var queryParameters = new NameValueCollection();

		foreach (var (key, value) in parameters)
		{
			// Only values are decoded, so "A%20B" is stored as "A B" while keys are kept as given.
			queryParameters.Add(key, WebUtility.UrlDecode(value));
		}

		// Kept because ViewModel may still be null here, so OnAppearing can hand the parameters
		// over once it exists.
		_query = queryParameters;
		HandleQueryParameters(queryParameters);
	}

	protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
	{
		await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

		if (_query is not null)
		{
			ViewModel.HandleQueryParameters(_query);
		}

		// Cleared after one use so later appearances, including reshows, do not apply the same
		// parameters again.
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
		// See CoreViewHost.Disappeared() && IViewNavigation.Show()
		//
		// NOTE: OnDisappeared can be called BEFORE OnAppeared.
		//       This can cause us to loose our DataContext/ViewModel reference.
		//       It will result in a NPE, hence the ViewModel guard in the if-statement below.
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

			// A cancel set by the view model skips the base disappearing step entirely.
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
