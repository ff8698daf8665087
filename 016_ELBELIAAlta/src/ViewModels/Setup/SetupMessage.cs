/*
 * Navigation message that opens the Setup screen, either directly or from a routed URI with query
 * parameters. The query is URL-decoded and held until the screen appears, then handed once to the
 * view model. The lifecycle overrides forward appearing, appeared, disappearing and disappeared
 * events to the Setup view model, which can cancel leaving the screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Alta.ViewModels.Setup
{
    [ScreenMessage]
    public class SetupMessage : ScreenChangeMessage<SetupViewModel>, IRoutableScreenRequest
    {
        private NameValueCollection? _query;

        /// <summary>
        /// Route name under which this message is found for URI navigation.
        /// </summary>
        public string RouteName { get; } = "Setup";

        public SetupMessage() : base(MelbevoViewContext.Setup)
        {
        }

        protected override Task ShowScreen()
        {
            ViewContextHub.ChangeViewContext(this, MelbevoViewContext.Setup);
            return base.ShowScreen();
        }

        /// <summary>
        /// Private, so URI-based instances are made only through Create.
        /// </summary>
        SetupMessage(Uri uri) : base(uri)
        {
        }

        public static SetupMessage Create(Uri uri)
        {
            return new SetupMessage(uri);
        }

        /// <summary>
        /// Each value is decoded, so "a%20b" and "a+b" both become "a b". A repeated key is added
        /// rather than replaced, so both its values are kept.
        /// </summary>
        public void ApplyQueryAttributes(IDictionary<string, string> parameters)
        {
            var queryStrings = new NameValueCollection();
            foreach (var item in parameters)
                queryStrings.Add(item.Key, WebUtility.UrlDecode(item.Value));
            _query = queryStrings;
            // Passes the parameters on right away if a view model exists; the stored copy lets
            // OnAppearing deliver them after the view model is shown.
            HandleQueryParameters(queryStrings);
        }

        protected sealed override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
        {
            await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
            if (_query is not null)
                ViewModel.HandleQueryParameters(_query);
            // Cleared so a reshow does not apply the same query again.
            _query = null;
            await ViewModel.OnAppearing(this).ConfigureAwait(false);
        }

        protected sealed override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
        {
            // Unlike appearing, the view model is told before the base class.
            await ViewModel.OnAppeared(this).ConfigureAwait(false);
            await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
        }

        protected sealed override async Task OnDisappeared(IViewNavigation viewHost)
        {
            if (ViewModel is not null)
                await ViewModel.OnDisappeared(this).ConfigureAwait(false);

            await base.OnDisappeared(viewHost).ConfigureAwait(false);
        }

        protected sealed override async Task OnDisappearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow,
            CancelEventArgs cancelEventArgs)
        {
            if (ViewModel is not null)
            {
                await ViewModel.OnDisappearing(this, cancelEventArgs).ConfigureAwait(false);

                // A cancel set by the view model stops the base from continuing to leave the
                // screen.
                if (cancelEventArgs.Cancel)
                    return;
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
