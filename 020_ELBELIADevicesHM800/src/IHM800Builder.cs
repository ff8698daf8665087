using ELBELIA.Devices.HM800.CAN.IO;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Creates the device on top of a given CAN message layer, so a different transport can be
    /// supplied.
    /// </summary>
    public interface IHM800Builder
    {
        /// <summary>
        /// Builds a new device with a specified communication layer.
        /// </summary>
        /// <param name="logger">The logger responsible for handling the device's log messages.</param>
        /// <param name="messageProvider">Interface object that can send messages on a specified communication layer.</param>
        HM800Device Build(IDeviceLogger logger, ICanCommunication messageProvider);
    }
}
