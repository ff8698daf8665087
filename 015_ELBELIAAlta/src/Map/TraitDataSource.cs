namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Where a trait value came from.
    /// </summary>
    public enum TraitDataSource
    {
        Keyboard,
        Gps,
        Device,
        Dependency,

        /// <summary>
        /// A trait the user types in (the program's name for Keyboard).
        /// </summary>
        User = Keyboard,

        /// <summary>
        /// A device trait, worked out from its dependency traits (the SQLite store's name for Device).
        /// </summary>
        Calculated = Device,
        DeviceProperty = Device,

        /// <summary>
        /// Data that came in through an import feed rather than from the keyboard or a device.
        /// </summary>
        UdpImport,
        MonitorX,
        MonitorZ
    }
}
