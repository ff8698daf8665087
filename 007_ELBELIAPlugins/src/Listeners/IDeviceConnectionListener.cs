using System;
using ELBELIA.Devices;

namespace ELBELIA.Plugins.Listeners
{
    /// <summary>
    /// IsDeviceBusy lets a listener ignore transient states while an enable, disable, halt
    /// or resume is in progress.
    /// </summary>
    public interface IDeviceConnectionListener
    {
        bool IsDeviceBusy { get; }

        event EventHandler IsDeviceBusyChanged;

        event EventHandler<DisabledEventArgs> DeviceDisabled;
        event EventHandler<EnabledEventArgs> DeviceEnabled;
        event EventHandler<HaltedEventArgs> DeviceHalted;
        event EventHandler DeviceResumed;
    }
}
