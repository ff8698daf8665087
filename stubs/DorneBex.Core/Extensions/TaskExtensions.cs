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

        /// <summary>Returns the value, or throws naming the expression that was null.</summary>
        public static T ThrowIfNull<T>(this T? value, [CallerArgumentExpression(nameof(value))] string? name = null) where T : class
            => value ?? throw new ArgumentNullException(name);
    }
}
