/*
 * A service plugin with no behaviour of its own: Enable and both Disable overloads do nothing, and
 * the Task versions complete at once.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    public class NoteTakingServicePlugin : IServicePlugin
    {
        /// <summary>
        /// There is no setter and no constructor assigns it, so it always reads false.
        /// </summary>
        public bool IsEnabled { get; }

        public void Disable()
        {
        }

        public Task Disable(bool raiseDisableEvents)
        {
            return Task.CompletedTask;
        }

        public Task Enable()
        {
            return Task.CompletedTask;
        }

        public event EventHandler<DisabledEventArgs> Disabled;
        public event EventHandler<CancelEventArgs> Disabling;
        public event EventHandler<EnabledEventArgs> Enabled;
        public event EventHandler<CancelEventArgs> Enabling;
    }
}
