using ELBELIA.Plugins.Scripting;

namespace ELBELIA.Devices
{
    /// <summary>
    /// The program hands each enabled data storer the map's setting store along with its data path;
    /// a scripted plugin passes it on to its script, and other storers do not read map settings.
    /// </summary>
    public static class DataStorerExtensions
    {
        public static void SetMapSettingStore(this IDataStorer dataStorer, IMapSettingStore settingStore)
        {
            (dataStorer as ScriptedPlugin)?.SetMapSettingStore(settingStore);
        }
    }
}
