/*
 * Extends the H2 settings panel list with a SCiO export item. It keeps the device typed as
 * H3GrainGage so the item receives it without a cast.
 */
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.Plugin.H2;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins;

namespace ELBELIA.Devices.Plugin.H3
{
    public class H3SettingsProvider : H2SettingsProvider
    {
        private readonly H3GrainGage _h3;

        public H3SettingsProvider(H3GrainGage device, PluginConfiguration configuration)
            : base(device, configuration)
        {
            _h3 = device;
        }

        protected override System.Collections.Generic.List<ISettingPanelItem> CreatePanelItems()
        {
            var items = base.CreatePanelItems();
            // Appended after the base items, so SCiO appears last in the panel list.
            items.Add(new ScioExportPanelItem(_h3, ViewFactory, Logger));
            return items;
        }
    }
}
