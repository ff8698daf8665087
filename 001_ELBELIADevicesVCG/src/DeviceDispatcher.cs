using System;
using System.Threading;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// Runs actions on the synchronization context of the thread that made it (the program's UI
    /// thread), waiting for them; where there was none, or the caller is on it already, the action
    /// runs at once on the calling thread.
    /// </summary>
    public class DeviceDispatcher
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public void Invoke(Action action)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                action();
                return;
            }

            _context.Send(state => action(), null);
        }
    }
}
