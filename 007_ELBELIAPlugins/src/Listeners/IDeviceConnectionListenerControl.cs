namespace ELBELIA.Plugins.Listeners
{
    /// <summary>
    /// Lets the one who starts an enable, disable, halt or resume mark the device busy until it ends.
    /// </summary>
    public interface IDeviceConnectionListenerControl : IDeviceConnectionListener
    {
        void SetBusy(bool busy);
    }
}
