using System;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// The outcome of a device command: a wait handle that is set on completion, the error (if
    /// any) and the decision taken after an error (abort, retry or ignore).
    /// </summary>
    public interface IDeviceCommandResult : IDisposable
    {
        int CommandKey { get; }

        WaitHandle CommandWaitHandle { get; }

        WaitHandle ErrorDecisionWaitHandle { get; }

        Exception Exception { get; }

        bool IsComplete { get; }

        bool CompletedSuccessfully { get; }

        bool CompletedSynchronously { get; }

        bool IsPending { get; }

        TimeSpan Elapsed { get; }

        /// <summary>How long the command took, once it completed.</summary>
        TimeSpan? CompletionTime { get; }

        bool IsDisposed { get; }

        bool Abort { get; }

        bool Retry { get; }

        bool Ignore { get; }

        bool HasErrorDecision { get; }

        bool ErrorDecisionPending { get; set; }

        bool ErrorDecisionHandled { get; set; }

        IDeviceCommandResult RetryResult { get; set; }

        void DecideToAbort();

        void DecideToRetry();

        void DecideToIgnore();
    }

    public delegate void DeviceCommandCallback(IDeviceCommandResult result);
}
