// Stands in for DorneBex.Mvvm.ViewContextHub of the maker's MVVM library: the current view context and its cleaning.
using System;
using System.Threading.Tasks;

namespace DorneBex.Mvvm
{
    public static class ViewContextHub
    {
        private static readonly object Sync = new();
        private static ViewContext _currentContext = ViewContext.Application;

        public static ViewContext CurrentContext
        {
            get
            {
                lock (Sync) return _currentContext;
            }
        }

        public static event EventHandler<ViewContextChangedEventArgs>? CurrentViewContextChanged;

        public static event EventHandler<ViewContextCleanEventArgs>? ViewContextCleaning;

        public static event EventHandler<ViewContextCleanEventArgs>? ViewContextCleaned;

        /// <summary>Makes <paramref name="context"/> current; the change event is raised even when it stays the same.</summary>
        public static void ChangeViewContext(object? sender, ViewContext context) => RaiseViewContextChanged(sender, context);

        /// <summary>Changes the context on the application's dispatcher when there is one, and completes when the handlers' work is done.</summary>
        public static Task ChangeViewContextAsync(this object? sender, ViewContext context)
        {
            if (Mvvm.Current?.Dispatcher is { } dispatcher && !dispatcher.CheckAccess())
                return dispatcher.InvokeAsync(() => RaiseViewContextChanged(sender, context));
            return RaiseViewContextChanged(sender, context);
        }

        private static Task RaiseViewContextChanged(object? sender, ViewContext context)
        {
            ViewContext previous;
            lock (Sync)
            {
                previous = _currentContext;
                _currentContext = context ?? throw new ArgumentNullException(nameof(context));
            }
            var args = new ViewContextChangedEventArgs(previous, context);
            CurrentViewContextChanged?.Invoke(sender, args);
            return args.WhenHandled();
        }

        /// <summary>
        /// Cleaning handlers run, and their work is awaited, before cleaned handlers; a null context cleans nothing.
        /// </summary>
        public static async Task CleanViewContext(object? sender, ViewContext? context)
        {
            if (context is null) return;
            var cleaning = new ViewContextCleanEventArgs(context);
            ViewContextCleaning?.Invoke(sender, cleaning);
            await cleaning.WhenHandled().ConfigureAwait(false);
            var cleaned = new ViewContextCleanEventArgs(context);
            ViewContextCleaned?.Invoke(sender, cleaned);
            await cleaned.WhenHandled().ConfigureAwait(false);
        }
    }
}
