/*
 * Carries a request to show the current-trait legend screen, either built from a view model
 * (pushed asynchronously in the Harvest context) or rebuilt from a URI through Create. Query
 * parameters are URL-decoded, passed to the view model at once, and kept until the next
 * OnAppearing, where they are passed again. The lifecycle overrides forward each navigation step
 * to the view model around the base call, in a fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	[ScreenMessage]
	public class CurrentTraitLegendMessage : ScreenChangeMessage<CurrentTraitLegendViewModel>, IRoutableScreenRequest
	{
		/// <summary>
		/// Fixed route name this message reports through IRoutableScreenRequest.
		/// </summary>
		public string RouteName { get; } = "CurrentTraitLegend";
		/// <summary>
		/// Parameters waiting to be replayed on the next OnAppearing; null when none are pending.
		/// </summary>
		private NameValueCollection? _query;

		public CurrentTraitLegendMessage(CurrentTraitLegendViewModel viewModel) : base(viewModel, MelbevoViewContext.Harvest)
		{
			Type = ScreenRequestType.PushAsync;
		}
		private CurrentTraitLegendMessage(System.Uri uri) : base(uri)
		{
		}
		public static CurrentTraitLegendMessage Create(System.Uri uri)
		{
			return new CurrentTraitLegendMessage(uri);
		}
		public void ApplyQueryAttributes(IDictionary<string, string> parameters)
		{
			var queryCollection = new NameValueCollection();
			foreach (var param in parameters)
			{
				// Values are URL-decoded before storing, and a repeated key keeps every value
				// under that one key.
				queryCollection.Add(param.Key, WebUtility.UrlDecode(param.Value));
			}
			_query = queryCollection;

			// The view model gets the parameters here and again in OnAppearing, so it may see the
			// same set twice.
			HandleQueryParameters(queryCollection);
		}
		protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel? viewModel, bool isReshow)
		{
			await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
			if (_query != null)
			{
				ViewModel.HandleQueryParameters(_query);
			}
			// Cleared after use so a later reshow does not apply stale parameters.
			_query = null;
			await ViewModel.OnAppearing(this).ConfigureAwait(false);
		}
		protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel? viewModel, bool isReshow)
		{
			// The view model is notified before the base, the reverse of OnAppearing, where the
			// base runs first.
			await ViewModel.OnAppeared(this).ConfigureAwait(false);
			await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
		}
		protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
		{
			if (ViewModel != null)
			{
				await ViewModel.OnDisappeared(this).ConfigureAwait(false);
			}
			await base.OnDisappeared(viewHost).ConfigureAwait(false);
		}
		protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel? viewModel, bool isReshow, System.ComponentModel.CancelEventArgs cancelEventArgs)
		{
			if (ViewModel != null)
			{
				await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
				// A cancel set by the view model stops the base from running, so the screen stays.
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
}
