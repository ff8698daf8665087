/*
 * Pairs a shared CAN port with a release callback; every Dispose call invokes that callback again,
 * and a null callback is skipped.
 */
using System;
using ELBELIA.Devices;

namespace ELBELIA.ServiceApp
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

        public void Dispose()
        {
            _releaseAction?.Invoke(this);
        }
    }
}
