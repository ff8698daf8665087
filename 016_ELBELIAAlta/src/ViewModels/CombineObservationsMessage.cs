/*
 * Opens the combine-observations screen, either from code with a collection time and optional
 * plots or from a route URI through Create. Query attributes arrive as a string dictionary and are
 * URL-decoded into a NameValueCollection. They go to the base and the view model at once, and a
 * copy is kept for the next OnAppearing, which hands it to the view model again and then drops it.
 * Each lifecycle override forwards to the view model. On disappearing, the view model can cancel
 * before the base handler runs.
 */
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Map;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels
{
	[ScreenMessage]
	public class CombineObservationsMessage : ScreenChangeMessage<CombineObservationsViewModel>, IRoutableScreenRequest
	{
		/// <summary>
		/// Holds decoded parameters from ApplyQueryAttributes until the next OnAppearing; null once
		/// consumed.
		/// </summary>
		private NameValueCollection? _query;

		/// <inheritdoc/>
		public string RouteName { get; } = "CombineObservations";

		/// <summary>
		/// Initializes a new instance of the <see cref="CombineObservationsMessage"/> class.
		/// </summary>
		/// <param name="collectionTime">The trait collection time of the observations.</param>
		/// <param name="plotsToEdit">The plots to edit, if any.</param>
		public CombineObservationsMessage(TraitCollectionTime collectionTime, IList<PlotPosition>? plotsToEdit = null)
			: base(MelbevoViewContext.Harvest)
		{
			PlotsToEdit = plotsToEdit;
			CollectionTime = collectionTime;
			Type = ScreenRequestType.OpenNew;
		}

		public TraitCollectionTime CollectionTime { get; }

		public IList<PlotPosition>? PlotsToEdit { get; }

		/// <summary>
		/// Route-based path: CollectionTime, PlotsToEdit and Type are left unset here.
		/// </summary>
		private CombineObservationsMessage(Uri uri)
			: base(uri)
		{
		}

		public static CombineObservationsMessage Create(Uri uri) => new CombineObservationsMessage(uri);

		/// <inheritdoc/>
		public void ApplyQueryAttributes(IDictionary<string, string> parameters)
		{
			NameValueCollection nameValue = new NameValueCollection();
			foreach (var kvp in parameters)
				nameValue.Add(kvp.Key, WebUtility.UrlDecode(kvp.Value));

			_query = nameValue;
			HandleQueryParameters(nameValue);
		}

		/// <inheritdoc/>
		protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
		{
			await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);

			if (_query != null)
				ViewModel.HandleQueryParameters(_query);

			// Cleared so a later reshow does not apply the same parameters again.
			_query = null;

			await ViewModel.OnAppearing(this).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
		{
			// The view model is notified before the base, the reverse of OnAppearing.
			await ViewModel.OnAppeared(this).ConfigureAwait(false);

			await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
		{
			if (ViewModel != null)
				await ViewModel.OnDisappeared(this).ConfigureAwait(false);

			await base.OnDisappeared(viewHost).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
		{
			if (ViewModel != null)
			{
				await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);
				// A cancel from the view model skips the base handler, so the screen stays.
				if (cancelEventArgs.Cancel)
					return;
			}

			await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
		{
			base.HandleQueryParameters(nameValueCollection);

			ViewModel?.HandleQueryParameters(nameValueCollection);
		}
	}
}
