// Stands in for DorneBex.Core.DataChannel of the maker's core library: an unbounded channel whose single reader hands each written item to a handler.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace DorneBex.Core
{
    public static class DataChannel
    {
        /// <summary>
        /// Starts the reader at once. An exception of the handler goes to <paramref name="onError"/> (or the trace) and reading goes on.
        /// </summary>
        public static DataChannel<T> CreateUnbounded<T>(Func<T, CancellationToken, Task> handler, Action<Exception>? onError = null, bool singleWriter = false)
            => new(handler, onError, singleWriter);
    }

    public sealed class DataChannel<T> : IDisposable
    {
        private readonly Channel<T> _channel;
        private readonly CancellationTokenSource _cancellation = new();
        private readonly Func<T, CancellationToken, Task> _handler;
        private readonly Action<Exception>? _onError;

        internal DataChannel(Func<T, CancellationToken, Task> handler, Action<Exception>? onError, bool singleWriter)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
            _onError = onError;
            _channel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true, SingleWriter = singleWriter });
            Completion = Task.Run(ReadAll);
        }

        /// <summary>Completes when the reader stops (after Dispose).</summary>
        public Task Completion { get; }

        /// <summary>False once the channel is disposed.</summary>
        public bool TryWrite(T item) => _channel.Writer.TryWrite(item);

        /// <summary>Stops taking items and cancels the item being handled.</summary>
        public void Dispose()
        {
            if (!_channel.Writer.TryComplete()) return;
            _cancellation.Cancel();
        }

        private async Task ReadAll()
        {
            var token = _cancellation.Token;
            try
            {
                while (await _channel.Reader.WaitToReadAsync(token).ConfigureAwait(false))
                {
                    while (_channel.Reader.TryRead(out var item))
                    {
                        try
                        {
                            await _handler(item, token).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException) when (token.IsCancellationRequested)
                        {
                            return;
                        }
                        catch (Exception ex)
                        {
                            if (_onError != null) _onError(ex);
                            else Trace.WriteLine(ex.ToString());
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
        }
    }
}
