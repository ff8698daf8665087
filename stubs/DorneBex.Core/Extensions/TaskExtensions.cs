// Stands in for the task and argument helpers of the maker's core library (namespace DorneBex.Core).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DorneBex.Core
{
    public static class TaskExtensions
    {
        /// <summary>Completes once the token is cancelled (throws OperationCanceledException then).</summary>
        public static Task AwaitCancelled(this CancellationToken token) => Task.Delay(Timeout.Infinite, token);

        /// <summary>Waits for the task at most <paramref name="timeout"/>; throws TimeoutException after that (the task keeps running).</summary>
        public static Task WithTimeout(this Task task, TimeSpan timeout) => task.WaitAsync(timeout);

        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout) => task.WaitAsync(timeout);

        /// <summary>Returns the value, or throws naming the expression that was null.</summary>
        public static T ThrowIfNull<T>(this T? value, [CallerArgumentExpression(nameof(value))] string? name = null) where T : class
            => value ?? throw new ArgumentNullException(name);
    }
}
