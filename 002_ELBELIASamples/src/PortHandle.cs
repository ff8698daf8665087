/*
 * A disposable token that pairs a CAN port with a release callback. Disposing it invokes the
 * callback with the handle itself, which CanPortManager uses to count active users of the shared
 * port.
 */
using System;
using ELBELIA.Devices;

namespace ELBELIA.Samples
{
    public class PortHandle : IDisposable
    {
        private readonly Action<PortHandle> _releaseAction;

        public PortHandle(ICanPort port, Action<PortHandle> releaseAction)
        {
            _releaseAction = releaseAction;
            Port = port;
        }

        public ICanPort Port { get; }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Each call to Dispose invokes the callback again; if the callback is null, Dispose
            // does nothing.
            _releaseAction?.Invoke(this);
        }

        #endregion
    }
}
