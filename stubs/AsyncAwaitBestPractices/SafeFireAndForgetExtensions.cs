// Stand-in for AsyncAwaitBestPractices.SafeFireAndForgetExtensions: runs a task without awaiting it and hands its exception to a handler.
using System;
using System.Threading.Tasks;

namespace AsyncAwaitBestPractices
{
    public static class SafeFireAndForgetExtensions
    {
        private static Action<Exception> _defaultExceptionHandler;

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
            catch (Exception ex) when (_defaultExceptionHandler != null || onException != null)
            {
                _defaultExceptionHandler?.Invoke(ex);
                onException?.Invoke(ex);
            }
        }

        public static async void SafeFireAndForget<TException>(this Task task, Action<TException> onException = null, bool continueOnCapturedContext = false)
            where TException : Exception
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (TException ex) when (_defaultExceptionHandler != null || onException != null)
            {
                _defaultExceptionHandler?.Invoke(ex);
                onException?.Invoke(ex);
            }
        }

        public static void SafeFireAndForget(this ValueTask task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            task.AsTask().SafeFireAndForget(onException, continueOnCapturedContext);
        }
    }
}
