namespace ELBELIA.Devices.HM800.CAN.IO
{
    /// <summary>
    /// The interface to a class that offers emulated and real <see cref="ICanPort"/> implementations
    /// </summary>
    public interface ICanPortProvider
    {
        /// <summary>
        /// Gets a <see cref="ICanPort"/> that interfaces with real devices via serial port communication
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="moduleAddresses">The <see cref="IModule"/>s to interface with</param>
        /// <param name="logger"><see cref="IDeviceLogger"/></param>
        /// <returns></returns>
        ICanPort GetCanPort(string portName, byte[] moduleAddresses, IDeviceLogger logger);

        /// <summary>
        /// Gets a <see cref="ICanPort"/> that emulates device functionality
        /// </summary>
        /// <param name="moduleAddresses">The <see cref="IModule"/>s to offer emulated capabilities for</param>
        /// <param name="logger"><see cref="IDeviceLogger"/></param>
        /// <returns></returns>
        ICanPort GetEmulatedPort(byte[] moduleAddresses, IDeviceLogger logger);

        /// <summary>
        /// Gets a <see cref="ICanPort"/> that emulates device functionality
        /// </summary>
        /// <param name="moduleAddresses">The <see cref="IModule"/>s to offer emulated capabilities for</param>
        /// <param name="logger"><see cref="IDeviceLogger"/></param>
        /// <param name="emulatorFile">The HMExpr file used by the emulator to provide logic and variables</param>
        /// <returns></returns>
        ICanPort GetEmulatedPort(byte[] moduleAddresses, IDeviceLogger logger, string emulatorFile);
    }
}
