using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Named settings stored with a map.
    /// </summary>
    public interface IMapSettingStore
    {
        void DeleteSetting(string name);

        T GetSetting<T>(string name, Func<string, T> converter);

        bool HasSetting(string name);

        void SaveSetting(string name, string value);
    }
}
