// Stands in for the SafeBeginInvoke dispatcher helper of the maker's WPF library.
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace DorneBex.Wpf
{
    public static class DispatcherExtensions
    {
        /// <summary>Queues the action unless the dispatcher is shutting down; an exception it throws is traced, not raised on the dispatcher.</summary>
        public static DispatcherOperation? SafeBeginInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished) return null;
            return dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            });
        }
    }
}
