using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.Commands
{
    public class CommandEventArgs<T> : EventArgs
    {
        public CommandEventArgs(T commandKey)
        {
            CommandKey = commandKey;
        }

        public T CommandKey { get; }
    }

    public class CompletedCommandEventArgs<T> : CommandEventArgs<T>
    {
        public CompletedCommandEventArgs(T commandKey, IList<IDeviceCommandResult> results)
            : base(commandKey)
        {
            Results = results ?? new List<IDeviceCommandResult>();
        }

        public IList<IDeviceCommandResult> Results { get; }
    }

    /// <summary>
    /// A command failed. As an error, handlers may decide to abort, retry or ignore it; the
    /// decision is passed on to the failed results.
    /// </summary>
    public class CommandFailedEventArgs<T> : ErrorEventArgs
    {
        public CommandFailedEventArgs(T commandKey, Exception exception, IList<IDeviceCommandResult> results = null)
            : base(exception?.Message, exception)
        {
            CommandKey = commandKey;
            Results = results ?? new List<IDeviceCommandResult>();
        }

        public T CommandKey { get; }

        public IList<IDeviceCommandResult> Results { get; }
    }
}
