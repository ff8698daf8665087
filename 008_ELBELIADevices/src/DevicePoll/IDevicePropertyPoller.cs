namespace ELBELIA.Devices.DevicePoll
{
    /// <summary>Polls values of diagnostic properties while diagnostics are enabled.</summary>
    public interface IDevicePropertyPoller
    {
        string Name { get; }

        void Enable();

        void Disable();
    }
}
