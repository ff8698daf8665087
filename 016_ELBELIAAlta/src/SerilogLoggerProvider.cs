/*
 * Returns a new SerilogDeviceLogger on each request, named by the given string or by the type's
 * short name.
 */
namespace ELBELIA.Alta
{
    using System;
    using ELBELIA.Devices;

    public class SerilogLoggerProvider : IDeviceLoggerProvider
    {
        public IDeviceLogger GetDeviceLogger(string name)
        {
            return new SerilogDeviceLogger(name);
        }

        public IDeviceLogger GetDeviceLogger(Type type)
        {
            return new SerilogDeviceLogger(type.Name);
        }
    }
}
