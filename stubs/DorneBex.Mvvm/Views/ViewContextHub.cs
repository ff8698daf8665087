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
        public static void ChangeViewContext(object? sender, ViewContext context)
        {
            ViewContext previous;
            lock (Sync)
            {
                previous = _currentContext;
                _currentContext = context ?? throw new ArgumentNullException(nameof(context));
            }
            CurrentViewContextChanged?.Invoke(sender, new ViewContextChangedEventArgs(previous, context));
        }

        /// <summary>Changes the context on the application's dispatcher when there is one.</summary>
        public static Task ChangeViewContextAsync(this object? sender, ViewContext context)
        {
            if (Mvvm.Current?.Dispatcher is { } dispatcher && !dispatcher.CheckAccess())
                return dispatcher.InvokeAsync(() => ChangeViewContext(sender, context));
            ChangeViewContext(sender, context);
            return Task.CompletedTask;
        }

        /// <summary>Cleaning handlers run before cleaned handlers; a null context cleans nothing.</summary>
        public static Task CleanViewContext(object? sender, ViewContext? context)
        {
            if (context is null) return Task.CompletedTask;
            var args = new ViewContextCleanEventArgs(context);
            ViewContextCleaning?.Invoke(sender, args);
            ViewContextCleaned?.Invoke(sender, args);
            return Task.CompletedTask;
        }
    }
}
