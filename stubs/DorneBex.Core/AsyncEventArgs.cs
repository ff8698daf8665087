// Stands in for System.AsyncEventArgs of the maker's core library: event data whose async handlers the raiser can await.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace System
{
    public class AsyncEventArgs : EventArgs
    {
        private readonly List<Task> _handlers = new();

        /// <summary>Runs a handler's work and lets the raiser await it; call it before the handler's first await.</summary>
        public Task HandleAsync(Func<Task> handler)
        {
            var task = handler();
            lock (_handlers) _handlers.Add(task);
            return task;
        }

        public Task WhenHandled()
        {
            lock (_handlers) return Task.WhenAll(_handlers.ToArray());
        }
    }

    public static class AsyncEventHandlerExtensions
    {
        /// <summary>Raises the event and awaits the work its handlers handed over; null args become a fresh AsyncEventArgs.</summary>
        public static Task InvokeAsync<T>(this EventHandler<T>? handler, object? sender, T? args) where T : AsyncEventArgs
        {
            if (args == null)
            {
                if (typeof(T) != typeof(AsyncEventArgs)) throw new ArgumentNullException(nameof(args));
                args = (T)new AsyncEventArgs();
            }
            handler?.Invoke(sender, args);
            return args.WhenHandled();
        }

        public static Task InvokeAsync(this EventHandler<AsyncEventArgs>? handler, object? sender)
            => handler.InvokeAsync(sender, new AsyncEventArgs());

        /// <summary>Raises a plain event with AsyncEventArgs, so handlers that take them can hand over work the raiser awaits.</summary>
        public static Task InvokeAsync(this EventHandler? handler, object? sender)
        {
            var args = new AsyncEventArgs();
            handler?.Invoke(sender, args);
            return args.WhenHandled();
        }
    }
}
