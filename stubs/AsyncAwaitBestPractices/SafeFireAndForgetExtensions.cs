// Stand-in for AsyncAwaitBestPractices.SafeFireAndForgetExtensions: runs a task without awaiting it and hands its exception to a handler.
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        private static Action<Exception> _defaultExceptionHandler;
        private static bool _shouldAlwaysRethrowException;

        /// <summary>
        /// With <paramref name="shouldAlwaysRethrowException"/> true, an exception of a fire-and-forget task is
        /// thrown again after the handlers ran, which ends the process.
        /// </summary>
        public static void Initialize(bool shouldAlwaysRethrowException = false)
        {
            _shouldAlwaysRethrowException = shouldAlwaysRethrowException;
        }

        /// <summary>
        /// Sets the handler that receives the exceptions of every fire-and-forget task, beside the
        /// handler given to the call.
        /// </summary>
        public static void SetDefaultExceptionHandling(Action<Exception> onException)
        {
            _defaultExceptionHandler = onException ?? throw new ArgumentNullException(nameof(onException));
        }

        public static void RemoveDefaultExceptionHandling()
        {
            _defaultExceptionHandler = null;
        }

        public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (_defaultExceptionHandler != null || onException != null || _shouldAlwaysRethrowException)
            {
                _defaultExceptionHandler?.Invoke(ex);
                onException?.Invoke(ex);
                if (_shouldAlwaysRethrowException) throw;
            }
        }

        public static async void SafeFireAndForget<TException>(this Task task, Action<TException> onException = null, bool continueOnCapturedContext = false)
            where TException : Exception
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (TException ex) when (_defaultExceptionHandler != null || onException != null || _shouldAlwaysRethrowException)
            {
                _defaultExceptionHandler?.Invoke(ex);
                onException?.Invoke(ex);
                if (_shouldAlwaysRethrowException) throw;
            }
        }

        public static void SafeFireAndForget(this ValueTask task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            task.AsTask().SafeFireAndForget(onException, continueOnCapturedContext);
        }
    }
}
