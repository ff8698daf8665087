/*
 * Saves and loads settings files for one HM800Device, using the paths kept by the base loader.
 * Serialization goes through HM800Settings and loading through SetupHelper.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using Newtonsoft.Json;

namespace ELBELIA.Devices.HM800
{
  public class HM800DeviceLoader : HM800DeviceLoaderBase
  {
    private readonly HM800Device _hm800;

    public HM800DeviceLoader(HM800Device device, string deviceRoot, string configRoot, IDeviceLogger deviceLogger, IDiagnosticLogger diagnosticLogger) : base(device, deviceRoot, configRoot, deviceLogger, diagnosticLogger)
    {
      _hm800 = device;
    }

    /// <summary>
    /// Settings are read from the device before any check. While the device is enabled with the
    /// emulator on, nothing is written. An enabled device writes the main file; a disabled one
    /// writes the temp file.
    /// </summary>
    public override void StoreSettings()
    {
      var settings = HM800Settings.GetSettingsFromDevice((HM800Device) Device);

      if (Device.IsEnabled && Device.EnableEmulator)
      {
        DeviceLogger.InfoFormatted("Not storing settings to file because emulator is enabled");
        return;
      }

      HM800Settings.Serialize(Device.IsEnabled ? SettingsFilePath : TempSettingsFilePath, settings);
    }

    public override void LoadSettings(string settingsPath)
    {
      // An empty path throws the same exception as null.
      if (string.IsNullOrEmpty(settingsPath))
      {
        throw new ArgumentNullException(nameof(settingsPath));
      }

      if (!File.Exists(settingsPath))
      {
        throw new FileNotFoundException(Devices.Properties.Resource.HM800DeviceLoader_LoadSettings_The_settings_file_does_not_exist_, settingsPath);
      }

      SetupHelper.LoadHM800Settings(_hm800, settingsPath);
    }

    public override void LoadSettings()
    {
      SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, _hm800);
    }
  }
}
