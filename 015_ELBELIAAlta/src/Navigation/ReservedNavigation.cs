/*
 * Holds fixed navigation names and a setting key, and adds extension methods on IMapSettingStore.
 * These keep the executed navigations as one compressed, serialized list stored under
 * ExecutedNavigationsSetting, and both reading and writing handle the whole list.
 */
using System.Collections.Generic;
using ELBELIA.Devices;
using JS.Common.Extensions;

namespace ELBELIA.Alta.Navigation
{
    using System.ComponentModel;

    [Localizable(false)]
    public static class ReservedNavigation
    {
        #region Public Fields

        public static readonly string Harvest = "Harvest";

        public static readonly string NoteTaking = "NoteTaking";

        public static readonly string SettingPrefix = "Nav_";

        #endregion

        #region Other

        public static readonly string ExecutedNavigationsSetting = "ExecutedNavigations";

        public static IList<ExecutedNavigationData> GetExecutedNavigations(this IMapSettingStore database)
        {
            return database.GetSetting(
                ExecutedNavigationsSetting,
                s =>
                {
                    // A null or empty stored string yields null rather than an empty list.
                    if (string.IsNullOrEmpty(s))
                        return null;
                    return s.Deserialize<IList<ExecutedNavigationData>>(usingCompression: true);
                });
        }

        public static void AddOrUpdateExecutedNavigation(this IMapSettingStore settingStorage, ExecutedNavigationData executedNavigationData)
        {
            var existingNavs = settingStorage.GetExecutedNavigations() ?? new List<ExecutedNavigationData>();
            // Removing the item by its equality and then appending it replaces a matching entry
            // and moves it to the end, so no duplicate is added.
            existingNavs.Remove(executedNavigationData);
            existingNavs.Add(executedNavigationData);
            settingStorage.SaveSetting(ExecutedNavigationsSetting, existingNavs.SerializeToString(preferCompression: true));
        }

        #endregion
    }
}
