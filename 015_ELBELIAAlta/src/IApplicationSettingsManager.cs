/*
 * Key-value settings: the provider reads and writes strings by key, tracks unsaved changes, and
 * saves to a path.
 */
namespace ELBELIA.Alta
{
    public interface IApplicationSettingsManager
    {
        IApplicationSettingsProvider Provider { get; }
        void Save();
    }

    public interface IApplicationSettingsProvider
    {
        bool Dirty { get; }
        string ReadSetting(string key);
        void Save(string path);
        string TryReadSetting(string key);
        void WriteSetting(string key, string value);
    }
}
