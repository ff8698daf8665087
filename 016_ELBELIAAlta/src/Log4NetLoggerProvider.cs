/*
 * Returns a new Log4NetDeviceLogger on each request, named by the given string or by the type's
 * short name.
 */
namespace ELBELIA.Alta
{
    using System;
    using ELBELIA.Devices;

    public class Log4NetLoggerProvider : IDeviceLoggerProvider
    {
        public IDeviceLogger GetDeviceLogger(string name)
        {
            return new Log4NetDeviceLogger(name);
        }

        public IDeviceLogger GetDeviceLogger(Type type)
        {
            return new Log4NetDeviceLogger(type.Name);
        }
    }
}
