/*
 * A screen-change message that opens the collection setup view model. It is built either in code
 * around an ActiveMapInfo or from a route URI. Query parameters that arrive through routing are
 * URL-decoded and applied at once, then stored and replayed onto the view model when the screen
 * appears, since ViewModel can be null when they arrive. The lifecycle overrides forward
 * appearing, appeared, disappearing and disappeared to the view model. The view model can cancel
 * disappearing before the base handling runs.
 */
using ELBELIA.Alta.Storage.System;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ELBELIA.Alta.ViewModels
{
    [ScreenMessage]
    public class CollectionSetupMessage : ScreenChangeMessage<CollectionSetupViewModel>, IRoutableScreenRequest
    {
        /// <summary>
        /// Pending decoded query, kept from ApplyQueryAttributes until the next OnAppearing replays
        /// it and resets it to null.
        /// </summary>
        private NameValueCollection _query;

        public string RouteName { get; } = "CollectionSetup";

        /// <summary>
        /// The code-built path requires ActiveMapInfo, throwing on null, and always requests Show.
        /// </summary>
        public CollectionSetupMessage(ActiveMapInfo activeMapInfo) : base(ViewContext.None)
        {
            this.ActiveMapInfo = activeMapInfo ?? throw new ArgumentNullException(nameof(activeMapInfo));
            this.Type = ScreenRequestType.Show;
        }

        public ActiveMapInfo ActiveMapInfo { get; }

        #region // MARK: - Construction

        /// <summary>
        /// The URI path passes only the URI to the base, leaving ActiveMapInfo null.
        /// </summary>
        private CollectionSetupMessage(Uri uri) : base(uri) { }

        public static CollectionSetupMessage Create(Uri uri)
        {
            return new CollectionSetupMessage(uri);
        }

        #endregion

        #region // MARK: - IRoutableScreenRequest

        public void ApplyQueryAttributes(IDictionary<string, string> parameters)
        {
            var query = new NameValueCollection();
            foreach (var parameter in parameters)
            {
                // Decodes each value, so "a%20b" becomes "a b". NameValueCollection matches keys
                // case-insensitively by default, so keys differing only in case end up joined
                // under one entry.
                query.Add(parameter.Key, System.Net.WebUtility.UrlDecode(parameter.Value));
            }
            _query = query;
            // Applied immediately as well, but the view model call is skipped while ViewModel is
            // null; the stored _query covers that case on appearing.
            HandleQueryParameters(query);
        }

        #endregion

        #region // MARK: - Message Handling

        protected sealed override async Task OnAppearing(
            IViewNavigation viewHost,
            IViewModel viewModel,
            bool isReshow)
        {
            await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(continueOnCapturedContext: false);

            // Apply any query parameters that were applied from navigation.
            if (_query is not null)
            {
                ViewModel.HandleQueryParameters(_query);
            }
            // Cleared so that a later reshow does not reapply parameters from an earlier
            // navigation.
            _query = null;

            await ViewModel.OnAppearing(this).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected sealed override async Task OnAppeared(
            IViewNavigation viewHost,
            IViewModel viewModel,
            bool isReshow)
        {
            // The view model is notified before the base appeared handling, the opposite order
            // from OnAppearing.
            await ViewModel.OnAppeared(this).ConfigureAwait(continueOnCapturedContext: false);

            await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
        {
            if (ViewModel is not null)
            {
                await ViewModel.OnDisappeared(this).ConfigureAwait(continueOnCapturedContext: false);
            }

            await base.OnDisappeared(viewHost).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected sealed override async Task OnDisappearing(
            IViewNavigation viewHost,
            IViewModel viewModel,
            bool isReshow,
            CancelEventArgs cancelEventArgs)
        {
            if (ViewModel is not null)
            {
                await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(continueOnCapturedContext: false);

                // A cancel set by the view model ends here, so the base disappearing logic never
                // runs.
                if (cancelEventArgs.Cancel)
                {
                    return;
                }
            }

            await base.OnDisappearing(viewHost, viewModel, isReshow, cancelEventArgs).ConfigureAwait(continueOnCapturedContext: false);
        }

        protected override void HandleQueryParameters(NameValueCollection nameValueCollection)
        {
            base.HandleQueryParameters(nameValueCollection);

            ViewModel?.HandleQueryParameters(nameValueCollection);
        }

        #endregion
    } // End of: public class CollectionSetupMessage
} // End of: namespace HM.Alta.ViewModels
