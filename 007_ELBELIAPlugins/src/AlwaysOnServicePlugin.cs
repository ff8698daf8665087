/*
 * A service plugin whose state cannot change: IsEnabled always reads true, both Disable overloads
 * and Enable do nothing, and the Task versions complete at once.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    public class AlwaysOnServicePlugin : IServicePlugin
    {
        /// <summary>
        /// Constant true; calling Disable does not change it.
        /// </summary>
        public bool IsEnabled => true;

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
