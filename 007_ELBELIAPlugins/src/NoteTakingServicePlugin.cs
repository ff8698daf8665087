using System;
using System.ComponentModel;
using System.Windows.Controls;
using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Placeholder service plugin: IsEnabled is always false and Enable/Disable do nothing.
    /// </summary>
    public class NoteTakingServicePlugin : IServicePlugin
    {
        public bool IsEnabled { get; }

        public void Disable()
        {
        }

        public void Disable(bool raiseDisableEvents)
        {
        }

        public void Enable()
        {
        }

        public event EventHandler<DisabledEventArgs> Disabled;
        public event EventHandler<CancelEventArgs> Disabling;
        public event EventHandler<EnabledEventArgs> Enabled;
        public event EventHandler<CancelEventArgs> Enabling;
    }
}
