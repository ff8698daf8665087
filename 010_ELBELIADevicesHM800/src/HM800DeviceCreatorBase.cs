/*
 * Builds and tears down an HM800-family device plugin. CreatePlugin does its work once per
 * instance: it gets the device from a subclass and prepares the emulator settings file. It then
 * wires up the moisture curve object, settings manager, calibrator provider, setting panel,
 * harvest setup and quad screens, and reports script validation problems to the user.
 * RegisterServices hands those objects to the registrar, so it depends on CreatePlugin having run
 * first. DestroyPlugin unhooks the device events and disposes each object. A static lock and flag
 * let only one creator in the process build the shared built-in settings provider until that
 * creator is destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;
using Newtonsoft.Json;
using Notifications = Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
  public abstract class HM800DeviceCreatorBase : IPluginCreator
  {
    public const string MoistureCurveFolderName = "Curves";
    /// <summary>
    /// Guards _deviceUtilities together with the static _isDeviceUtilitiesCreated flag, so creators
    /// on different threads cannot both build the shared provider.
    /// </summary>
    private static readonly object HM800Lock = new object();
    /// <summary>
    /// Static, so script validation reporting from several creators runs one at a time and their
    /// notifications do not interleave.
    /// </summary>
    private static readonly object DeviceScriptResultsLock = new object();
    /// <summary>
    /// Set by whichever instance first builds the built-in settings provider. It is cleared only
    /// when that instance destroys it, which lets another creator build it again on its next
    /// CreatePlugin.
    /// </summary>
    private static bool _isDeviceUtilitiesCreated;

    /// <summary>
    /// Passed unchanged to HM800CalibratorProvider by the default GetCalibrationProvider;
    /// subclasses that override that hook may ignore it.
    /// </summary>
    protected readonly Tuple<string, string, string>[] CalibratorConfigs;
    private readonly string _imageFileName;
    private ICalibratorProvider _calibratorProvider;

    private Dictionary<string, object> _configurationData;

    private IHM800Device _device;
    private HM800HarvestSetup _harvestSetup;

    private HM800SettingPanelProvider _settingsProvider;
    private PluginConfiguration _configuration;
    private BuiltInSettingsProvider _deviceUtilities;
    private HM800QuadScreenProvider _hm800QuadScreens;


    protected abstract HM800SettingsManager GetSettingsManager(PluginConfiguration configuration);
    protected abstract IHM800Device GetDevice(IDeviceLogger logger);

    protected HM800MoistureCurveConfigurable MoistureCurveConfigurable { get; private set; }

    /// <summary>
    /// IsH2Device is assigned before the null check, so it is set even when the constructor throws.
    /// The image name becomes a png under the plugin's Resources folder for the setting panel.
    /// </summary>
    protected HM800DeviceCreatorBase(string imageFileName, bool isH2Device,
      params Tuple<string, string, string>[] calibratorConfigs)
    {
      IsH2Device = isH2Device;
      if (imageFileName == null)
      {
        throw new ArgumentNullException(nameof(imageFileName));
      }

      _imageFileName = imageFileName;
      CalibratorConfigs = calibratorConfigs;
    }

    protected PluginConfiguration Configuration => _configuration;

    public bool IsH2Device { get; set; }
    public HM800SettingsManager SettingsManager { get; private set; }

    public HM800SettingPanelProvider SettingsProvider => _settingsProvider;

    public IHM800Device GrainGage => _device;

    /// <summary>
    /// Each member is null-checked before release, so calling this before CreatePlugin or calling
    /// it twice does nothing harmful. Events are removed before Dispose so the device no longer
    /// calls back into this creator.
    /// </summary>
    public virtual void DestroyPlugin()
    {
      if (_device != null)
      {
        _device.TareWarning -= WhenTareWarningIsReceived;
        _device.Enabling -= WhenDeviceIsEnabling;
        _device.Dispose();
        _device = null;
      }

      if (SettingsManager != null)
      {
        SettingsManager.Dispose();
        SettingsManager = null;
      }

      if (MoistureCurveConfigurable != null)
      {
        MoistureCurveConfigurable.Dispose();
        MoistureCurveConfigurable = null;
      }

      if (_harvestSetup != null)
      {
        _harvestSetup.Dispose();
        _harvestSetup = null;
      }

      if (_deviceUtilities != null)
      {
        // The static flag is reset only by the instance that owns the utilities, letting another
        // creator rebuild them later.
        lock (HM800Lock)
        {
          _deviceUtilities.Cleanup();
          _deviceUtilities = null;
          _isDeviceUtilitiesCreated = false;
        }
      }
      if (_hm800QuadScreens != null)
      {
        _hm800QuadScreens.Dispose();
        _hm800QuadScreens = null;
      }
    }

    /// <summary>
    /// Expects CreatePlugin to have run; before that, the panel provider and harvest setup handed
    /// over are null and the diagnostics provider gets a null device. The utilities are registered
    /// only by the creator that built them.
    /// </summary>
    public virtual void RegisterServices(ELBELIA.Plugins.Services.IPluginServiceRegistrar serviceRegistrar)
    {
      serviceRegistrar.RegisterService((IDiagnosticsProvider) GetCustomDiagnosticsProvider(_device));
      serviceRegistrar.RegisterService((ISettingPanelProvider) SettingsProvider);
      serviceRegistrar.RegisterService((IHarvestSetup) _harvestSetup);
      if (_hm800QuadScreens != null)
      {
        serviceRegistrar.RegisterService((IQuadViewProvider) _hm800QuadScreens);
      }

      if (_deviceUtilities != null)
      {
        serviceRegistrar.RegisterService((ISettingPanelProvider)_deviceUtilities);
      }

    }

    public virtual IReadOnlyDictionary<string, object> ConfigurationData
    {
      get
      {
        // Built lazily on first read. The subgroup is fixed by IsH2Device at that moment, so later
        // changes to IsH2Device are not reflected.
        return _configurationData ?? (_configurationData = new Dictionary<string, object>
        {
          {
            "subgroup",
            IsH2Device ? ReservedPluginSubGroups.H2 : ReservedPluginSubGroups.HM800
          }
        });
      }
    }

    /// <summary>
    /// Only the first call does any work; later calls return the same device and ignore the
    /// configuration passed in.
    /// </summary>
    public virtual IEnableable CreatePlugin(PluginConfiguration configuration)
    {
      if (_device == null)
      {
        _configuration = configuration;

        _device = GetDevice(configuration.Logger);
        _device.Enabling += WhenDeviceIsEnabling;

        // If ConfigurationRoot/Settings/Emulator.xml exists, it is used as is. Otherwise, the
        // files in the plugin's Settings folder are copied beside it first.
        var defaultEmulatorFile = Path.Combine(configuration.ConfigurationRoot, "Settings", "Emulator.xml");
        if (File.Exists(defaultEmulatorFile))
        {
          _device.EmulatorDirectory = defaultEmulatorFile;
        }
        else
        {
          var emulatorSrcDirectory = Path.Combine(configuration.PluginRoot, "Settings");
          if (Directory.Exists(emulatorSrcDirectory))
          {
            foreach (var file in Directory.GetFiles(emulatorSrcDirectory))
            {
              var name = Path.GetFileName(file);
              // Skips any file whose name contains HM800Settings. A null name is skipped too,
              // because null compared with false is false.
              if (name?.Contains("HM800Settings") == false)
              {
                var emulatorDir = Path.GetDirectoryName(defaultEmulatorFile);

                if (emulatorDir != null)
                {
                  if (!Directory.Exists(emulatorDir))
                  {
                    Directory.CreateDirectory(emulatorDir);
                  }
                  var targetFile = Path.Combine(emulatorDir, name);
                  // Files that already exist in the target folder are kept, so user edits are not
                  // overwritten.
                  if (!File.Exists(targetFile))
                  {
                    File.Copy(file, targetFile);
                  }
                }
              }
            }

            // Points at the default path even when no copied file was named Emulator.xml.
            _device.EmulatorDirectory = defaultEmulatorFile;
          }
          else
          {
            // In this case EmulatorDirectory is left unset.
            configuration.Logger.Warn($"Failed to find default emulator in directory {emulatorSrcDirectory}.");
          }
        }

        // The calibrator comes from a virtual hook that returns null in this class.
        MoistureCurveConfigurable = new HM800MoistureCurveConfigurable(_device,
          Path.Combine(configuration.ConfigurationRoot, MoistureCurveFolderName), GetMoistureCurveCalibrator(_device, configuration));
        _device.MoistureCurveConfigurable = MoistureCurveConfigurable;

        SettingsManager = GetSettingsManager(configuration);
        _calibratorProvider = GetCalibrationProvider(configuration);

        lock (DeviceScriptResultsLock)
        {
          // Script results are only read after GetSettingsManager has built the manager.
          if (SettingsManager.ScriptValidationResults != null && SettingsManager.ScriptValidationResults.Count > 0)
          {
            var sbScriptNames = new StringBuilder();
            var sbScriptResults = new StringBuilder();
            var count = 0;
            ScriptValidationResult? lastResult = null;
            // Sorting by result kind turns each kind into one run, and each run becomes one
            // notification. For example, A invalid, B missing and C invalid sort into the run A, C
            // with count 2, then the run B with count 1. The first run is flushed when the kind
            // changes, and the second after the loop.
            foreach (
              var result in
                SettingsManager.ScriptValidationResults.OrderBy(r => r.Result))
            {
              if (lastResult == null)
                lastResult = result.Result;

              if (lastResult != result.Result)
              {
                NotifyUser(configuration, sbScriptNames, sbScriptResults, count);
                sbScriptNames.Clear();
                sbScriptResults.Clear();
                lastResult = result.Result;
                count = 0;
              }

              if (lastResult == result.Result)
              {
                // Names are joined with commas. The explanation is written once per run, using the
                // first script of that run.
                sbScriptNames.AppendFormat(++count > 1 ? ",{0} " : "{0} ", result.ScriptName);
                if (count == 1)
                {
                  switch (result.Result)
                  {
                    case ScriptValidationResult.ErrorContentInvalid:
                      sbScriptResults.AppendFormat(Resource.ContainIssue_InvalidContent_and_archived_under_old,
                        Path.GetFileNameWithoutExtension(result.ScriptName), Path.GetExtension(result.ScriptName).TrimStart('.'));
                      break;
                    case ScriptValidationResult.ErrorContentMissing:
                      sbScriptResults.AppendFormat(
                        Resource.ContainIssue_MissingRequiredContent_archived_contact_support_via_phone,
                        Path.GetFileNameWithoutExtension(result.ScriptName), Path.GetExtension(result.ScriptName).TrimStart('.'),
                        result.ScriptName, result.ScriptPath + Environment.NewLine, string.Empty);
                      break;
                    case ScriptValidationResult.ErrorDefaultScriptInvalid:
                      sbScriptResults.AppendFormat(Resource.ContainIssue_EmptyContent_replaced_withDefault, result.ScriptName);
                      break;
                    default:
                      configuration.Logger.ErrorFormatted("Device results contain unhandled result value '{0}'. script:{1}", result.Result, result.ScriptName);
                      sbScriptResults.AppendFormat(
                        "{0} contains issue '{1}' and was not handled properly by KT. please tell him so that this can get resolved.",
                        result.ScriptName, result.Result);
                      break;
                  }
                }
              }
            }
           
            // Flushes the final run, which the in-loop change check never reaches.
            if (count > 0)
            {
              NotifyUser(configuration, sbScriptNames, sbScriptResults, count);
            }
          }
        }

        _settingsProvider = new HM800SettingPanelProvider(_device, Path.Combine(configuration.PluginRoot, "Resources",
            $"{_imageFileName}.png"),
          SettingsManager, MoistureCurveConfigurable, _calibratorProvider, configuration.ApplicationServiceProvider.GetService<IViewFactory>(),
          configuration.ApplicationServiceProvider.GetLogger("HM800SettingPanelProvider"));

        _device.TareWarning += WhenTareWarningIsReceived;


        // Shares the settings manager's loader so harvest setup and settings panel work on the
        // same stored settings.
        _harvestSetup = new HM800HarvestSetup(_device, MoistureCurveConfigurable, configuration.ApplicationServiceProvider, SettingsManager.Loader, true);
        _hm800QuadScreens = new HM800QuadScreenProvider(_device);

        lock (HM800Lock)
        {
          // Only the first creator in the process gets here; the others leave _deviceUtilities
          // null and so never register it.
          if (!_isDeviceUtilitiesCreated && _deviceUtilities == null)
          {
            configuration.Logger.DebugFormatted("{0} created the device utilities", _device.Name);
            _deviceUtilities =
              new BuiltInSettingsProvider(configuration.ApplicationServiceProvider);
            _isDeviceUtilitiesCreated = true;
          }
        }
      }

      return _device;
    }

    /// <summary>
    /// Hook for subclasses. Returning null leaves the moisture curve object without a calibrator.
    /// </summary>
    protected virtual ICalibrator GetMoistureCurveCalibrator(IHM800Device device, PluginConfiguration configuration)
    {
      return null;
    }
    protected virtual ICalibratorProvider GetCalibrationProvider(PluginConfiguration configuration)
    {
      return new HM800CalibratorProvider(_device, configuration.Logger, configuration.PluginRoot, CalibratorConfigs);
    }

    /// <summary>
    /// On each enabling, CAN logging is switched on only if a can.log file exists in the
    /// configuration root. Before CreatePlugin stores the configuration, this does nothing.
    /// </summary>
    private void WhenDeviceIsEnabling(object sender, CancelEventArgs e)
    {
      if (_configuration != null)
      {
        SerialCanPort.CANLoggingEnabled = File.Exists(Path.Combine(_configuration.ConfigurationRoot, "can.log"));
      }
    }

    protected virtual ICustomDiagnosticsProvider GetCustomDiagnosticsProvider(IHM800Device device)
    {
      return new HM800CustomDiagnosticsProvider(device, null);
    }

    private void WhenTareWarningIsReceived(object sender, TareWarningEventArgs e)
    {
      SendTareWarningToast(_device, e);
    }
    /// <summary>
    /// Static so other devices can reuse it. The tare value is converted to display units and
    /// followed by the short unit name, and the toast title names the device.
    /// </summary>
    public static void SendTareWarningToast(IDevice device, TareWarningEventArgs e)
    {
      var stringValue = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(e.DeviceProperty.Formatter, e.DeviceProperty.DevicePropertyUnits, e.TareValue);
      var unitsString = DevicePropertyFormatter.ConvertToDisplayUnitsShort(e.DeviceProperty.DevicePropertyUnits);

      Notifications.ToastNotification.SendWarning(
        string.Format(CultureInfo.CurrentCulture,
          Resource.WarningPanelViewModel_OnTareWarning__0___1__is_out_of_tare___2___, e.PropertyOwner,
          e.DeviceProperty.DisplayName.ToLowerInvariant(), stringValue + " " + unitsString),
        string.Format(CultureInfo.CurrentCulture,
          Resource.WarningPanelViewModel_DeviceWarningOccurred_Warning_received_from___0_, device.Name));
    }

    /// <summary>
    /// The blocking warning is waited on before the toast with the same text is sent. Because this
    /// runs inside DeviceScriptResultsLock, that wait keeps other creators from reporting their
    /// scripts.
    /// </summary>
    private void NotifyUser(PluginConfiguration configuration, StringBuilder scriptNames, StringBuilder msgResults, int count)
    {
      configuration.Logger.WarnFormatted("{0} device script warnings: \r\n{1}\r\n{2}", _device.Name, scriptNames, msgResults);
      var msg = string.Format(Resource.HM800DeviceCreatorBase_NotifyUser_The_following__0__scripts_have_warnings_ + "\r\n{1}\r\n{2}", count, scriptNames, msgResults);
      var msgTitle = string.Format(Resource.HM800DeviceCreatorBase_NotifyUser__0__Script_Warnings, _device.Name);
      Notifications.BlockingUserNotification.SendWarning(msg, msgTitle).Wait();
      Notifications.ToastNotification.SendWarning(msg, msgTitle);
    }
  }
}
