/*
 * Predefined plugin groupings with fixed names and display labels, covering device families,
 * configurators, grain gages, GNSS and data.
 */
namespace ELBELIA.Plugins
{
    public static class ReservedPluginSubGroups
    {
        /// <summary>
        /// Each read builds a new instance. Because equality uses GroupName, == still matches, e.g.
        /// HM800 == HM800 is true although the two objects differ.
        /// </summary>
        public static PluginGrouping HM800 => new PluginGrouping("hm800", "HM800");

        public static PluginGrouping H2 => new PluginGrouping("h2", "H2");

        public static PluginGrouping H3 => new PluginGrouping("h3", "H3");

        public static PluginGrouping HM800Configurator => new PluginGrouping("hm800-config", "HM800 Configurator");

        public static PluginGrouping H2Configurator => new PluginGrouping("h2-config", "H2 Configurator");
        /// <summary>
        /// The name and the label differ in form, e.g. the name grain-gage is shown as Grain Gages.
        /// </summary>
        public static PluginGrouping GrainGage => new PluginGrouping("grain-gage", "Grain Gages");

        public static PluginGrouping GrainGageDevice => new PluginGrouping("grain-gage-device", "Devices");

        public static PluginGrouping Gnss => new PluginGrouping("gnss", "GNSS");

        public static PluginGrouping Data => new PluginGrouping("data", "Data");

        public static PluginGrouping GrainGageDerivative => new PluginGrouping("grain-gage-derivative", "Grain Gage Derivatives");
        // replicate for more devices we want to bundle with plugins
    }
}
