namespace ELBELIA.Devices.Scio.Api
{
    /// <summary>
    /// Log levels of the SCiO server.
    /// </summary>
    public enum ServerLogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }
}
