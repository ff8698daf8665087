// Stands in for DorneBex.Mvvm.ScreenChangerHub of the maker's MVVM library: carries screen requests to the view hosts that show them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace DorneBex.Mvvm
{
    public static class ScreenChangerHub
    {
        private static readonly object Sync = new();
        private static readonly List<ViewNavigationHandler> Handlers = new();

        public static event EventHandler<PreviewScreenRequestEventArgs>? PreviewHideScreenRequested;

        public static event EventHandler<ScreenRequestFailedEventArgs>? ScreenRequestFailed;

        internal static bool HasHost
        {
            get
            {
                lock (Sync) return Handlers.Any(h => h.Token == null);
            }
        }

        internal static void Attach(ViewNavigationHandler handler)
        {
            lock (Sync) Handlers.Add(handler);
        }

        internal static void Detach(ViewNavigationHandler handler)
        {
            lock (Sync) Handlers.Remove(handler);
        }

        /// <summary>A tokenized message goes to the sub-navigation host with its token, any other to the main host.</summary>
        internal static Task RequestShow(ScreenRequest request, bool raiseFailure = true)
        {
            ViewNavigationHandler? handler;
            lock (Sync)
            {
                handler = Handlers.LastOrDefault(h => h.Token != null && h.Token == request.Message.Token)
                          ?? Handlers.FirstOrDefault(h => h.Token == null);
            }
            if (handler == null)
            {
                if (raiseFailure) RaiseFailed(request, new InvalidOperationException("No view host is attached to show screens."));
                return Task.CompletedTask;
            }
            return handler.Show(request, raiseFailure);
        }

        /// <summary>Hides go to the host that shows the message; a cancelled preview keeps it shown.</summary>
        internal static Task RequestHide(ScreenRequest request)
        {
            var preview = new PreviewScreenRequestEventArgs(request);
            PreviewHideScreenRequested?.Invoke(request.Message, preview);
            if (preview.Cancel)
            {
                request.Message.CancelHideRequest();
                return Task.CompletedTask;
            }

            ViewNavigationHandler? handler;
            lock (Sync) handler = Handlers.FirstOrDefault(h => h.Host.Contains(request.Message));
            if (handler == null)
            {
                request.Message.CancelHideRequest();
                return Task.CompletedTask;
            }
            return handler.Hide(request);
        }

        internal static void RaiseFailed(ScreenRequest request, Exception exception)
            => ScreenRequestFailed?.Invoke(request.Message, new ScreenRequestFailedEventArgs(request, ExceptionDispatchInfo.Capture(exception)));
    }
}
