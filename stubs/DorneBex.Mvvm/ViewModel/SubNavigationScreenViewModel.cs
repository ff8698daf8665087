// Stands in for DorneBex.Mvvm.ViewModel.SubNavigationScreenViewModel<TMessage> of the maker's MVVM library: a screen that hosts its own stack of tokenized screens.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace DorneBex.Mvvm.ViewModel
{
    public abstract class SubNavigationScreenViewModel<TMessage> : ScreenViewModel<TMessage>, IViewPresenterAttachable where TMessage : class, IScreenChangeMessage
    {
        private readonly IViewFactory _viewFactory;
        private readonly IViewModelLocator _viewModelLocator;
        private readonly ILoggerFactory _loggerFactory;
        private ViewNavigationHandler? _handler;

        protected SubNavigationScreenViewModel(string navigationToken, IViewFactory viewFactory, IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            NavigationToken = navigationToken ?? throw new ArgumentNullException(nameof(navigationToken));
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public string NavigationToken { get; }

        public ViewHost? ViewHost { get; private set; }

        /// <summary>The sub-host's navigator.</summary>
        public IViewNavigation? ViewNavigator => ViewHost;

        public void AttachViewPresenter(IViewPresenter viewPresenter)
        {
            _handler?.Dispose();
            ViewHost?.Dispose();
            _handler = null;
            ViewHost = null;
            if (viewPresenter == null) return;

            ViewHost = new ViewHost(_viewFactory, viewPresenter, _viewModelLocator, _loggerFactory.CreateLogger<ViewHost>());
            ViewHost.ScreenChanged += (_, _) => OnPropertyChanged(nameof(ViewHost));
            _handler = new ViewNavigationHandler(ViewHost, NavigationToken, OnPreviewHideScreenRequested, _loggerFactory);
        }

        /// <summary>Called before a screen of this host hides; set Cancel to keep it.</summary>
        protected virtual Task OnPreviewHideScreenRequested(ScreenRequest request, CancelEventArgs args) => Task.CompletedTask;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handler?.Dispose();
                ViewHost?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
