/*
 * Routes the identifier filter settings screen and passes its lifecycle on to
 * IdentifierFilterSettingsViewModel. Query parameters come in through ApplyQueryAttributes and are
 * URL-decoded. They are handed to the view model straight away and also kept in _query until
 * OnAppearing replays them and clears them. OnAppearing runs the base handler before the view
 * model. The appeared and both disappear handlers run the view model first, and a view model that
 * sets Cancel while disappearing stops the base handler from running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    [ScreenMessage]
    public class IdentifierFilterSettingsMessage : ScreenChangeMessage<IdentifierFilterSettingsViewModel>, IRoutableScreenRequest
    {
        public string RouteName { get; } = "IdentifierFilterSettings";
        /// <summary>
        /// Decoded query parameters kept from ApplyQueryAttributes until the next OnAppearing
        /// passes them to the view model; null means nothing is waiting.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection? _query;
        public IdentifierFilterSettingsMessage(IdentifierFilterSettingsViewModel viewModel) : base(viewModel, ViewContext.None)
        {
            Type = ScreenRequestType.Home;
        }

        IdentifierFilterSettingsMessage(Uri uri) : base(uri)
        {
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public static IdentifierFilterSettingsMessage Create(Uri uri) => new IdentifierFilterSettingsMessage(uri);

        public void ApplyQueryAttributes(IDictionary<string, string?> parameters)
        {
            var query = new System.Collections.Specialized.NameValueCollection();
            foreach (KeyValuePair<string, string?> item in parameters)
            {
                // Values are URL-decoded before they are stored, so a value "a%20b" reaches the
                // view model as "a b".
                query.Add(item.Key, WebUtility.UrlDecode(item.Value));
            }

            _query = query;
            HandleQueryParameters(query);
        }

        protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
        {
            await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
            if (_query != null)
            {
                ViewModel.HandleQueryParameters(_query);
            }

            // Cleared after use so that a later reshow does not apply the same query again.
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
            if (ViewModel != null)
            {
                await ViewModel.OnDisappeared(this).ConfigureAwait(false);
            }

            await base.OnDisappeared(viewHost).ConfigureAwait(false);
        }

        protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow, CancelEventArgs cancelEventArgs)
        {
            if (ViewModel != null)
            {
                await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);

                // ReSharper disable once MergeIntoPattern
                if (cancelEventArgs.Cancel)
                {
                    // Returning here skips the base disappearing handler whenever the view model
                    // has set Cancel.
                    return;
                }
            }

            await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(false);
        }

        protected override void HandleQueryParameters(System.Collections.Specialized.NameValueCollection nameValueCollection)
        {
            base.HandleQueryParameters(nameValueCollection);
            // ViewModel may still be null when query attributes are applied; in that case the copy
            // kept in _query is what reaches the view model at OnAppearing.
            ViewModel?.HandleQueryParameters(nameValueCollection);
        }
    }
}
