// Stands in for DorneBex.Mvvm.ViewNavigationHandler of the maker's MVVM library: hands the screen requests of the hub to one view host.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace DorneBex.Mvvm
{
    public sealed class ViewNavigationHandler : IDisposable
    {
        private readonly ILogger<ViewNavigationHandler> _logger;
        private readonly Func<ScreenRequest, CancelEventArgs, Task>? _previewHide;

        public ViewNavigationHandler(ViewHost host, IViewModelLocator viewModelLocator, ILoggerFactory loggerFactory)
            : this(host, null, null, loggerFactory)
        {
        }

        /// <summary>A handler for the screens tokenized with <paramref name="token"/>; <paramref name="previewHide"/> may cancel their hides.</summary>
        public ViewNavigationHandler(ViewHost host, string? token, Func<ScreenRequest, CancelEventArgs, Task>? previewHide, ILoggerFactory loggerFactory)
        {
            Host = host ?? throw new ArgumentNullException(nameof(host));
            Token = token;
            _previewHide = previewHide;
            _logger = (loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory))).CreateLogger<ViewNavigationHandler>();
            ScreenChangerHub.Attach(this);
        }

        internal ViewHost Host { get; }

        internal string? Token { get; }

        internal Task Show(ScreenRequest request, bool raiseFailure = true)
        {
            _logger.LogTrace("Screen request {Type} for {Screen}", request.Type, request.Message.GetType().Name);
            return Host.ShowView(request, raiseFailure);
        }

        internal async Task Hide(ScreenRequest request)
        {
            if (_previewHide != null)
            {
                var args = new CancelEventArgs();
                await _previewHide(request, args).ConfigureAwait(false);
                if (args.Cancel)
                {
                    request.Message.CancelHideRequest();
                    return;
                }
            }
            await Host.HideView(request).ConfigureAwait(false);
        }

        public void Dispose() => ScreenChangerHub.Detach(this);
    }
}
