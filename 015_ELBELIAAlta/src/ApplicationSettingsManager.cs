/*
 * Keeps application settings as a string-to-string dictionary stored as JSON in settings.json
 * under the system folder. Load builds the manager from that file, or from an empty dictionary
 * when the file is absent. The manager then listens on the default messenger for a shutdown
 * notification; on it, the manager writes the settings back once and stops listening. The provider
 * tracks a dirty flag on writes, so Save touches the file only after some value actually changed.
 * Developer mode is stored as one such setting through extension methods.
 */
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using JS.Common.Logging;
using Newtonsoft.Json;

namespace ELBELIA.Alta
{
  public class ApplicationSettingsManager : IApplicationSettingsManager
  {
    private const string SettingsFileName = "settings.json";
    private readonly ILogger _logger;
    private readonly string _path;

    private ApplicationSettingsManager(IApplicationSettingsProvider provider, ILogger logger)
    {
      _logger = logger;
      _path = Path.Combine(Locations.SystemFolderPath, SettingsFileName);
      Provider = provider;
      Messenger.Default.Register<NotificationMessage>(this, OnShutDownRequested);
    }

    public IApplicationSettingsProvider Provider { get; }

    public void Save()
    {
      // No write has changed a value, so the file is not rewritten.
      if (!Provider.Dirty)
        return;

      try
      {
        Provider.Save(_path);
      }
      catch (System.Exception e)
      {
        // A failed save is logged and swallowed, so shutdown carries on.
        _logger.Error("Failed to save application settings: " + e.Message + ".");
      }
    }

    private void OnShutDownRequested(NotificationMessage notificationMessage)
    {
      if (notificationMessage.Notification != "NotifyShutdown")
        return;

      Save();
      // Unregistering after the save keeps a repeated shutdown notification from saving again.
      Messenger.Default.Unregister<NotificationMessage>(this, OnShutDownRequested);
    }

    public static ApplicationSettingsManager Load(ILogger logger)
    {
      string path = Path.Combine(Locations.SystemFolderPath, SettingsFileName);

      if (File.Exists(path))
      {
        return new ApplicationSettingsManager(ApplicationSettingsProvider.FromFile(path), logger);
      }
      else
      {
        return new ApplicationSettingsManager(new ApplicationSettingsProvider(new Dictionary<string, string>()), logger);
      }
    }
  }

  public static class ReservedApplicationSettings
  {
    public static bool GetDeveloperModeEnabled(this IApplicationSettingsProvider provider)
    {
      var raw = provider.TryReadSetting("DeveloperMode");

      if (raw == null)
        return false;

      // Any stored value other than "true" in any letter case, such as "yes" or "1", reads as
      // false.
      return string.Compare(raw, "true", System.StringComparison.InvariantCultureIgnoreCase) == 0;
    }

    public static void SetDeveloperModeEnabled(this IApplicationSettingsProvider provider, bool value)
    {
      provider.WriteSetting("DeveloperMode", value ? "true" : "false");
    }
  }

  internal class ApplicationSettingsProvider : IApplicationSettingsProvider
  {
    private readonly Dictionary<string, string> _settingsCache;

    public bool Dirty { get; protected set; }

    public ApplicationSettingsProvider(Dictionary<string, string> settings)
    {
      _settingsCache = settings;
    }

    public string ReadSetting(string key)
    {
      // Unlike TryReadSetting, a missing key throws here instead of returning null.
      return _settingsCache[key];
    }

    public string TryReadSetting(string key)
    {
      if (!_settingsCache.ContainsKey(key))
        return null;

      return _settingsCache[key];
    }

    public void WriteSetting(string key, string value)
    {
      if (!Dirty)
      {
        // Once set, Dirty stays true. Only a new key or a different value raises it: writing
        // "false" over an existing "false" leaves it unchanged.
        Dirty = !_settingsCache.ContainsKey(key) || _settingsCache[key] != value;
      }

      _settingsCache[key] = value;
    }

    public void Save(string path)
    {
      // Overwrites the file with the whole dictionary as one JSON object.
      using (var streamWriter = new StreamWriter(path))
        JsonSerializer.Create().Serialize(streamWriter, _settingsCache);
    }

    public static ApplicationSettingsProvider FromFile(string path)
    {
      using (var streamReader = new StreamReader(path))
      using (var jsonReader = new JsonTextReader(streamReader))
      {
        var serializer = JsonSerializer.Create();

        var settings = serializer.Deserialize<Dictionary<string, string>>(jsonReader);

        return new ApplicationSettingsProvider(settings);
      }
    }
  }
}
