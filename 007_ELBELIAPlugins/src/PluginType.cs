namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines the items that can be returned from the built-in plugins.
    /// </summary>
    public enum PluginType
    {
        /// <summary>
        /// Defines a GrainGage attachment plugin.
        /// </summary>
        GrainGageAttachment,

        /// <summary>
        /// Defines a Stand-alone device plugin - typically drives device (non-GrainGage attachment).
        /// </summary>
        /// <remarks>
        /// Examples are: GPS Positionning System.
        /// </remarks>
        StandAloneDevice,

        /// <summary>
        /// Defines a GrainGage device plugin.
        /// </summary>
        GrainGage,

        /// <summary>
        /// Defines a plot collector plugin.
        /// </summary>
        PlotCollector,

        /// <summary>
        /// Defines an observation wedge plugin.
        /// </summary>
        ObservationWedge,

        /// <summary>
        /// Defines a device whose interface is shared and used on other components.
        /// </summary>
        SharedComponent,

        /// <summary>
        /// Defines a back-end service-like plugin that has no state held within a device interface.
        /// </summary>
        Service,

        /// <summary>
        /// Defines a plugin that applies to the whole application and may carry no assemblies.
        /// </summary>
        GlobalPlugin,

        /// <summary>
        /// The program's name for a grain gage device plugin.
        /// </summary>
        GrainGageDevice = GrainGage,

        /// <summary>
        /// Defines a moisture probe device plugin.
        /// </summary>
        MoistureProbeDevice = GlobalPlugin + 1,

        /// <summary>
        /// Defines a plot sensor plugin, a device that senses plots for the active plot collector.
        /// </summary>
        PlotSensor
    }
}
