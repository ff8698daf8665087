/*
 * Resolves where an HM800 device's settings, moisture curves and scripts live, creates the
 * user-side folders, and loads the scripts and settings that fit its concrete type. The
 * constructor derives every path from a configuration root for user copies and a device root for
 * defaults, and builds a script helper around a validator fed from an embedded JSON resource.
 * LoadDevice picks one private loader by trying casts in order; the file-based loaders load their
 * scripts, list those whose check was not OK, try the glean scripts, then load settings.
 * MoveOldFiles migrates an older layout, and derived classes supply settings storage.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.Scripting;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Holds the folder layout and the loading routines shared by concrete loaders. Derived classes
    /// supply StoreSettings and both LoadSettings overloads; this base calls only the path
    /// overload, and only from LoadTemporarySettings.
    /// </summary>
    public abstract class HM800DeviceLoaderBase
    {
        /// <summary>
        /// User scripts folder, configRoot combined with "Scripts". It is set once in the
        /// constructor, passed to every GetScriptPath call together with the default scripts
        /// folder, and is the destination for legacy .py files in MoveOldFiles.
        /// </summary>
        public string ScriptsPath { get; private set; }

        /// <summary>
        /// Folder holding both the main and the temporary settings file, configRoot combined with
        /// "Settings". The constructor creates it if it is missing, and every file-based loader
        /// passes it to LoadHM800Settings alongside DefaultSettingsPath.
        /// </summary>
        public string SettingsRoot {get; private set; }
        /// <summary>
        /// Calibration, CollectionSetup, Initialization and Tare are requested by every file-based
        /// loader below. Countdown is requested by every file-based loader except LoadClassic and
        /// is loaded only when it is found.
        /// </summary>
        private const string CalibrationScriptName = "Calibration.py";
        private const string CollectionSetupFileName = "CollectionSetup.py";
        private const string CountdownScriptFileName = "Countdown.py";

        /// <summary>
        /// Public, unlike most names here. The temporary name is the main name plus a .sdw suffix,
        /// so with configRoot "cfg" the two files sit side by side as
        /// cfg\Settings\HM800Settings.xml and cfg\Settings\HM800Settings.xml.sdw.
        /// </summary>
        public const string HM800SettingsFileName = "HM800Settings.xml";
        public const string HM800TempSettingsFileName = "HM800Settings.xml.sdw";
        private const string InitializationScriptFileName = "Initialization.py";
        /// <summary>
        /// The Left and Right files go into cycle slots 1 and 2 in the twin and triple loaders,
        /// while the Single names further down (Flush.py, Plot.py, Strip.py) go into slot 1 in the
        /// single-position loaders.
        /// </summary>
        private const string LeftFlushScriptFileName = "LeftFlush.py";
        private const string LeftPlotScriptFileName = "LeftPlot.py";
        private const string LeftStripScriptFileName = "LeftStrip.py";
        /// <summary>
        /// Used under both roots: configRoot\Curves holds the user curves and deviceRoot\Curves the
        /// defaults, and each file-based loader passes both folders to
        /// ValidateDefaultMoistureCurves before loading any script.
        /// </summary>
        private const string MoistureCurveFolderName = "Curves";
        private const string RightFlushScriptFileName = "RightFlush.py";
        private const string RightPlotScriptFileName = "RightPlot.py";
        private const string RightStripScriptFileName = "RightStrip.py";
        /// <summary>
        /// Like the curves folder, this name appears under both roots: configRoot\Scripts for user
        /// scripts and deviceRoot\Scripts for the default copies handed to GetScriptPath.
        /// </summary>
        private const string ScriptsFolderName = "Scripts";
        /// <summary>
        /// Names SettingsRoot under the configuration root and DefaultSettingsPath under the device
        /// root; public, as are the two settings file names.
        /// </summary>
        public const string SettingsFolderName = "Settings";
        private const string SingleFlushScriptName = "Flush.py";
        private const string SinglePlotScriptName = "Plot.py";
        private const string SingleStripScriptName = "Strip.py";
        private const string TareScriptName = "Tare.py";

        /// <summary>
        /// Added 01/16/2025 for all ELBELIA devices
        /// </summary>
        private const string GleanStartScriptName = "GleanStart.py";
        /// <summary>
        /// Paired with GleanStartScriptName. Both names are looked up only in TryLoadGleanScripts,
        /// where a missing file is logged at debug level and is never added to a loader's returned
        /// list.
        /// </summary>
        private const string GleanStopScriptName = "GleanStop.py";

        /// <summary>
        /// Reference to the device.
        /// </summary>
        public readonly IHM800Device Device;
        /// <summary>
        /// _configurationRoot and _deviceRoot keep the constructor arguments as given; every path
        /// field below is derived from one of them inside the constructor and none changes
        /// afterwards, since all are readonly.
        /// </summary>
        private readonly string _configurationRoot;
        private readonly string _defaultCurvesPath;
        /// <summary>
        /// The default curves, scripts and settings folders sit under the device root and are
        /// handed to the helpers as the second location. The constructor does not create them,
        /// unlike the user-side folders.
        /// </summary>
        private readonly string _defaultScriptsPath;
        protected readonly string DefaultSettingsPath;
        private readonly string _deviceRoot;
        /// <summary>
        /// Kept only so LoadDevice can assign it to Device.DiagnosticLogger; no other member reads
        /// it.
        /// </summary>
        private readonly IDiagnosticLogger _diagnosticLogger;
        /// <summary>
        /// configRoot\Curves. The constructor creates it, so the curve moves in MoveOldFiles have
        /// an existing destination folder, which File.Move needs because it does not create
        /// folders.
        /// </summary>
        private readonly string _moistureCurvePath;
        /// <summary>
        /// SettingsRoot\HM800Settings.xml. MoveOldFiles moves a legacy settings file here only when
        /// this file does not exist yet; otherwise the legacy copy is deleted.
        /// </summary>
        protected readonly string SettingsFilePath;
        /// <summary>
        /// The shadow settings path. This class only tests whether it exists, hands it to
        /// LoadSettings(string), and deletes it; writing it is left to other code.
        /// </summary>
        private readonly string _tempSettingsFilePath;
        /// <summary>
        /// Static, so a single instance is shared by all loaders: each constructor call replaces
        /// it, and SettingsHelper and every loader method use whichever helper was created most
        /// recently.
        /// </summary>
        protected static HM800SetupHelper SetupHelper;
        /// <summary>
        /// Passed to both the setup helper and the script helper in the constructor, and used
        /// directly for the debug messages in TryLoadGleanScripts.
        /// </summary>
        protected IDeviceLogger DeviceLogger;
        /// <summary>
        /// Resolves and checks every script path for the loaders. Each loader instance builds its
        /// own, around a validator that receives the ScriptFileInfo list read in the constructor.
        /// </summary>
        private readonly ScriptHelper _scriptHelper;

        #region Constructors

        /// <summary>
        /// Creates an instance of a HM800DeviceLoaderBase.
        /// </summary>
        /// <param name="device">reference to the Hi-Cap that should be loaded with settings.</param>
        /// <param name="deviceRoot">Device specific file root.</param>
        /// <param name="configRoot">Root of configuration files.</param>
        /// <param name="deviceLogger">Device logger.</param>
        /// <param name="diagnosticLogger">diagnostics logger.</param>
        public HM800DeviceLoaderBase(IHM800Device device, string deviceRoot, string configRoot, IDeviceLogger deviceLogger, IDiagnosticLogger diagnosticLogger)
        {
            // The device-root field has to be assigned before the path block below runs, because
            // the default scripts, curves and settings paths read it back through the DeviceRoot
            // property.
            Device = device;
            _deviceRoot = deviceRoot;
            _configurationRoot = configRoot;
            // appData is only another name for configRoot. The user curves folder, the user
            // scripts folder and the root folder created below are all built from it.
            string appData = configRoot;

            DeviceLogger = deviceLogger;
            _diagnosticLogger = diagnosticLogger;
            // Created before any path is computed and stored in the static field, replacing any
            // helper made by an earlier loader for every instance.
            SetupHelper = new HM800SetupHelper(deviceLogger);

            // The embedded resource text is written to a new temporary file and read back before
            // Json.NET turns it into the ScriptFileInfo list. Text that cannot be read as such a
            // list makes DeserializeObject throw, so construction fails before any folder is
            // created.
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, Resource.ggDefaultScriptHashes);
            var scriptFiles = JsonConvert.DeserializeObject<List<ScriptFileInfo>>(File.ReadAllText(fileName));

            // The validator built from that list is the only one this helper receives, so every
            // script lookup in the loaders below goes through it.
            _scriptHelper = new ScriptHelper(new ScriptFilesValidator(scriptFiles), deviceLogger);

            // Configuration locations
            SettingsRoot = Path.Combine(configRoot, SettingsFolderName);
            SettingsFilePath = Path.Combine(SettingsRoot, HM800SettingsFileName);
            _tempSettingsFilePath = Path.Combine(SettingsRoot, HM800TempSettingsFileName);
            _defaultScriptsPath = Path.Combine(DeviceRoot, ScriptsFolderName);
            _moistureCurvePath = Path.Combine(appData, MoistureCurveFolderName);
            _defaultCurvesPath = Path.Combine(DeviceRoot, MoistureCurveFolderName);
            ScriptsPath = Path.Combine(appData, ScriptsFolderName);
            DefaultSettingsPath = Path.Combine(DeviceRoot, SettingsFolderName);

            // Make sure everything exists so we don't throw exceptions everywhere else
            if (!Directory.Exists(appData))
            {
                // Only the user-side folders are created here; the three default folders under the
                // device root are not. Directory.CreateDirectory also creates any missing parent
                // folders.
                Directory.CreateDirectory(appData);
            }

            if (!Directory.Exists(_moistureCurvePath))
            {
                Directory.CreateDirectory(_moistureCurvePath);
            }

            if (!Directory.Exists(ScriptsPath))
            {
                Directory.CreateDirectory(ScriptsPath);
            }

            if (!Directory.Exists(SettingsRoot))
            {
                Directory.CreateDirectory(SettingsRoot);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the static helper, which belongs to the most recently constructed loader and is
        /// not necessarily the one created by this instance.
        /// </summary>
        public HM800SetupHelper SettingsHelper
        {
            get { return SetupHelper; }
        }

        /// <summary>
        /// The root path of configuration files.
        /// </summary>
        public string ConfigurationRoot
        {
            get { return _configurationRoot; }
        }

        /// <summary>
        /// The root of device specific files.
        /// </summary>
        public string DeviceRoot
        {
            // Read by the constructor and by MoveOldFiles; the backing field is readonly, so the
            // default and legacy locations cannot drift after construction.
            get { return _deviceRoot; }
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Removes only the shadow file and leaves the main settings file untouched. When no shadow
        /// file exists, the call does nothing.
        /// </summary>
        public void DiscardTemporarySettings()
        {
            if (File.Exists(_tempSettingsFilePath))
                File.Delete(_tempSettingsFilePath);
        }

        /// <summary>
        /// Implemented by derived classes; nothing in this base calls it.
        /// </summary>
        public abstract void StoreSettings();
        /// <summary>
        /// True while a file exists at the shadow path. LoadTemporarySettings makes the same
        /// existence test, so a true result here means that call will hand the file to
        /// LoadSettings(string).
        /// </summary>
        public bool HasTemporarySettings()
        {
            return File.Exists(_tempSettingsFilePath);
        }

        /// <summary>
        /// Exposes the shadow path built in the constructor, SettingsRoot combined with
        /// HM800TempSettingsFileName.
        /// </summary>
        public string TempSettingsFilePath { get { return _tempSettingsFilePath; } }

        /// <summary>
        /// Loads the settings from the hi-cap into the device.
        /// </summary>
        public List<ScriptValidationItem> LoadDevice()
        {
            // Attached before any type check, so the device carries the diagnostic logger even on
            // the demo path or when no cast matches.
            Device.DiagnosticLogger = _diagnosticLogger;

            // Casts are tried in a fixed order and the first match returns. If one of these
            // classes derives from another, the derived one has to stay above its base, or the
            // base's loader would handle it. TwinBdsHiCap, for example, is tested before
            // TwinHiCap.
            var twinBdsDevice = Device as TwinBdsHiCap;
            if (twinBdsDevice != null)
            { 
                return LoadTwinBdsHcgg(twinBdsDevice);
            }

            var twinDevice = Device as TwinHiCap;
            if (twinDevice != null)
            {
                return LoadTwinHcgg(twinDevice);
            }

            var singleDevice = Device as SingleHiCap;
            if (singleDevice != null)
            {
                return LoadSingleHcgg(singleDevice);
            }

            var singleDeviceBds = Device as SingleBdsHiCap;
            if (singleDeviceBds != null)
            {
                return LoadSingleBDSHcgg(singleDeviceBds);
            }

            var classicDevice = Device as Classic;
            if (classicDevice != null)
            {
                return LoadClassic(classicDevice);
            }

            var hm53Device = Device as Generic;
            if (hm53Device != null)
            {
                return LoadGeneric(hm53Device);
            }

            var subSamplerDevice = Device as GenericSubSampler;
            if (subSamplerDevice != null)
            {
                return LoadGenericSubSampler(subSamplerDevice);
            }

            var twinH2Device = Device as TwinH2;
            if (twinH2Device != null)
            {
                return LoadTwinFHM(twinH2Device);
            }

            var tripleH2Device = Device as TripleH2;
            if (tripleH2Device != null)
            {
                return LoadTripleFHM(tripleH2Device);
            }

            var singleH2Device = Device as SingleH2;
            if (singleH2Device != null)
            {
                return LoadSingleFHM(singleH2Device);
            }

            var miniH2Device = Device as MiniH2;
            if (miniH2Device != null)
            {
                return LoadH2Mini(miniH2Device);
            }

            // The demo loader returns nothing of its own, so the demo device and any device
            // matching none of the casts both end with an empty list, the same value a load with
            // no script issues returns.
            var demoDevice = Device as DemoSingleDevice;
            if (demoDevice != null)
            {
                LoadDemoDevice(demoDevice);
            }
            return new List<ScriptValidationItem>();
        }

        /// <summary>
        /// Does nothing when the shadow file is absent. Otherwise the derived LoadSettings(string)
        /// reads it, so how the shadow values are applied is decided there.
        /// </summary>
        public void LoadTemporarySettings()
        {
            if (!File.Exists(_tempSettingsFilePath))
                return;

            LoadSettings(_tempSettingsFilePath);
        }

        /// <summary>
        /// The parameterless overload has no caller in this base; the path overload is reached
        /// through LoadTemporarySettings.
        /// </summary>
        public abstract void LoadSettings();

        public abstract void LoadSettings(string settingsPath);

        /// <summary>
        /// Migrates an older layout in which the settings file and .py scripts sat directly in
        /// DeviceRoot and curves sat in DeviceRoot\Moisture Curves. A file is moved when its new
        /// location has no file of that name and deleted otherwise, so an existing new-layout file
        /// always wins and a second run finds nothing to move.
        /// </summary>
        public void MoveOldFiles()
        {
            // Look for and move old hicap specific files for backwards compatibility
            var legacyDeviceDirectory = DeviceRoot;
            // The legacy settings file sits directly under DeviceRoot, one level above
            // DefaultSettingsPath, so the default settings copy in DeviceRoot\Settings is left
            // alone.
            string oldSettingsFile = Path.Combine(DeviceRoot, HM800SettingsFileName);
            if (Directory.Exists(legacyDeviceDirectory))
            {
                // Settings
                if (File.Exists(oldSettingsFile))
                {
                    if (!File.Exists(SettingsFilePath))
                    {
                        // The destination folder SettingsRoot was created by the constructor,
                        // which this move depends on.
                        File.Move(oldSettingsFile, SettingsFilePath);
                    }
                    else
                    {
                        // A settings file already in the new location is kept and the legacy copy
                        // is discarded; the contents of the two are not compared.
                        File.Delete(oldSettingsFile);
                    }
                }

                // Scripts
                var scriptFiles = Directory.GetFiles(legacyDeviceDirectory, "*.py");
                // GetFiles with a pattern and no search option lists only the top folder, so the
                // default scripts in DeviceRoot\Scripts are not moved. Each legacy script goes to
                // ScriptsPath under its own file name.
                foreach (var file in scriptFiles)
                {
                    var fileName = Path.GetFileName(file);
                    if (fileName != null)
                    {
                        var destFile = Path.Combine(ScriptsPath, fileName);
                        if (!File.Exists(destFile))
                        {
                            File.Move(file, destFile);
                        }
                        else
                        {
                            // Same rule as for the settings file: a script with that name already
                            // in ScriptsPath is kept and the legacy one is deleted.
                            File.Delete(file);
                        }
                    }
                }
            }

            // Moisture Curves
            string oldCurvesDirectory = Path.Combine(DeviceRoot, "Moisture Curves");
            // The legacy curve folder name differs from the new Curves folder, so the default
            // curves in DeviceRoot\Curves are unaffected. Only .xml files are moved, into the user
            // curves folder.
            if (Directory.Exists(oldCurvesDirectory))
            {
                var curves = Directory.GetFiles(oldCurvesDirectory, "*.xml");
                foreach (var file in curves)
                {
                    var fileName = Path.GetFileName(file);
                    if (fileName != null)
                    {
                        var destFile = Path.Combine(_moistureCurvePath, fileName);
                        if (!File.Exists(destFile))
                        {
                            File.Move(file, destFile);
                        }
                        else
                        {
                            // A user curve with the same name is kept and the legacy copy is
                            // deleted.
                            File.Delete(file);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Classic loads only one cycle script, Flush in slot 1, and no Plot, Strip or countdown,
        /// followed by the four device scripts, the glean scripts and the settings. Every script is
        /// loaded whatever its result, and each non-OK result adds an item, so five items back
        /// means all five checks failed.
        /// </summary>
        private List<ScriptValidationItem> LoadClassic(Classic device)
        {
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);
            ScriptValidationResult result;

            var scriptFiles = new List<ScriptValidationItem>();

            // The out result is set while the argument is evaluated, before the load call runs,
            // and the next line reads it. Every step reuses result, so each check has to stay
            // directly after its own call.
            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush,
                1, _scriptHelper.GetScriptPath(SingleFlushScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            // The item records the file name and the user scripts folder rather than the path
            // GetScriptPath returned.
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleFlushScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            // Settings are read after every script, with SettingsRoot and DefaultSettingsPath as
            // the two locations.
            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }

        /// <summary>
        /// Gives the demo device one inline logging script for Plot in cycle slot 1 and one for
        /// each of four device scripts, with no file lookup, validation, glean scripts or settings
        /// file. Localizable(false) marks the literal script text as not meant for translation.
        /// </summary>
        [Localizable(false)]
        private void LoadDemoDevice(DemoSingleDevice device)
        {
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            device.ScriptRunner.LoadCycleScript(CycleScriptType.Plot, 1, "logger.Info(\"Demo plot script.\")");
            device.ScriptRunner.LoadDeviceScript(DeviceScriptType.CollectionSetup, "logger.Info(\"Demo collection setup script.\")");
            device.ScriptRunner.LoadDeviceScript(DeviceScriptType.Tare, "logger.Info(\"Demo tare script.\")");
            device.ScriptRunner.LoadDeviceScript(DeviceScriptType.Calibration, "logger.Info(\"Demo calibration script.\")");
            device.ScriptRunner.LoadDeviceScript(DeviceScriptType.Initialization, "logger.Info(\"Demo initialization script.\")");
        }

        /// <summary>
        /// Loads the single Plot script into slot 1, then the optional countdown, and has no Strip
        /// or Flush script; the device-script, glean and settings steps match the other file-based
        /// loaders.
        /// </summary>
        private List<ScriptValidationItem> LoadGeneric(Generic device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(SinglePlotScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SinglePlotScriptName, ScriptsPath, result));

            // Looked up with true as the fourth argument, as the glean scripts are, unlike the
            // required scripts.
            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            // Loaded only when a non-empty path comes back and the result is not NotFound. Once
            // loaded, OK and IgnoredFileIntegrity are not reported, and any other result adds an
            // item while the script stays loaded as PlotCountdown.
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            // Only OK is skipped for required scripts, so unlike the countdown, an
            // IgnoredFileIntegrity result here is reported.
            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }

        /// <summary>
        /// Same steps as LoadGeneric up to the settings load, followed by one extra firmware step.
        /// </summary>
        private List<ScriptValidationItem> LoadGenericSubSampler(GenericSubSampler device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(SinglePlotScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SinglePlotScriptName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);

            // DeviceRoot\Firmware is added after settings are loaded; this method does not check
            // that the folder exists.
            var firmwareSearchPath = Path.Combine(DeviceRoot, "Firmware");
            device.AddFirmwareSearchPath(firmwareSearchPath);

            return scriptFiles;
        }

        /// <summary>
        /// Loads the single-position Plot, Strip and Flush scripts into slot 1, the optional
        /// countdown, then the four device scripts, glean scripts and settings. At most eight items
        /// can come back: three cycle scripts, one countdown and four device scripts.
        /// </summary>
        private List<ScriptValidationItem> LoadSingleBDSHcgg(SingleBdsHiCap device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(SinglePlotScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SinglePlotScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(SingleStripScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleStripScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(SingleFlushScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleFlushScriptName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);

            return scriptFiles;
        }

        /// <summary>
        /// Same script set as the single BDS loader, but Plot, Strip, Flush and Calibration are
        /// resolved with a content requirement naming EvacuationTime, while Initialization,
        /// CollectionSetup, Tare and the countdown are resolved without it.
        /// </summary>
        private List<ScriptValidationItem> LoadSingleFHM(SingleH2 device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            // Built once and passed to every lookup that uses it. Whatever result GetScriptPath
            // gives under the requirement is treated like any other result: the script is loaded,
            // and it is listed unless the result is OK.
            var reqs = new ScriptContentRequirements(new List<ScriptContentRequirement>
            {
                new ScriptContentRequirement("EvacuationTime", false)
            });

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(SinglePlotScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SinglePlotScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(SingleStripScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleStripScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(SingleFlushScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleFlushScriptName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            // Calibration is the only device script here that gets the requirement; the other
            // device scripts use the five-argument lookup.
            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);

            return scriptFiles;
        }

        /// <summary>
        /// No Plot cycle script is loaded for this device, only Strip and Flush in slot 1, yet the
        /// optional countdown still goes to the PlotCountdown slot.
        /// </summary>
        private List<ScriptValidationItem> LoadH2Mini(MiniH2 device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var reqs = new ScriptContentRequirements(new List<ScriptContentRequirement>
            {
                new ScriptContentRequirement("EvacuationTime", false)
            });

            var scriptFiles = new List<ScriptValidationItem>();

            // Strip, Flush and Calibration share the EvacuationTime requirement built just above.
            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(SingleStripScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleStripScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(SingleFlushScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleFlushScriptName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            // Tare is the one script here checked against its own requirement, the text "H2Classic
            // Tare Script", instead of the EvacuationTime requirement.
            var tareReqs = new ScriptContentRequirements(new List<ScriptContentRequirement>
            {
                new ScriptContentRequirement("H2Classic Tare Script", false)
            });

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result, tareReqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);

            return scriptFiles;
        }

        /// <summary>
        /// Same steps and order as LoadSingleBDSHcgg, with no content requirements, and reached
        /// only for devices that are SingleHiCap but not one of the two twin types tested earlier.
        /// </summary>
        private List<ScriptValidationItem> LoadSingleHcgg(SingleHiCap device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(SinglePlotScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SinglePlotScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(SingleStripScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleStripScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(SingleFlushScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(SingleFlushScriptName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }

        /// <summary>
        /// Only slots 1 and 2 receive cycle scripts, from the Left and Right files, exactly as in
        /// LoadTwinFHM, with the EvacuationTime requirement on all six cycle scripts and on
        /// Calibration.
        /// </summary>
        private List<ScriptValidationItem> LoadTripleFHM(TripleH2 device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var reqs = new ScriptContentRequirements(new List<ScriptContentRequirement>
            {
                new ScriptContentRequirement("EvacuationTime", false)
            });

            var scriptFiles = new List<ScriptValidationItem>();

            // Slot 1 takes the Left file and slot 2 the Right file for each of Plot, Strip and
            // Flush. At most eleven items can come back: six cycle scripts, one countdown and four
            // device scripts.
            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(LeftPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 2, _scriptHelper.GetScriptPath(RightPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(LeftStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 2, _scriptHelper.GetScriptPath(RightStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(LeftFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftFlushScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 2, _scriptHelper.GetScriptPath(RightFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightFlushScriptFileName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }

        /// <summary>
        /// Loads the optional GleanStart and GleanStop device scripts when their resolved files
        /// exist and logs a debug line otherwise; nothing is added to any returned list either way.
        /// Whether a script loads depends on a non-null path that points to an existing file, not
        /// on the validation result.
        /// </summary>
        private void TryLoadGleanScripts(IHMGrainGage device)
        {
            ScriptValidationResult gleanScriptsResult;
            var gleanStartFilePath = _scriptHelper.GetScriptPath(GleanStartScriptName, ScriptsPath, _defaultScriptsPath, true, out gleanScriptsResult);
            var gleanStopFilePath = _scriptHelper.GetScriptPath(GleanStopScriptName, ScriptsPath, _defaultScriptsPath, true,out gleanScriptsResult);

            // The two scripts are handled independently, so a start script can load without a stop
            // script, and the other way round.
            if (gleanStartFilePath != null && File.Exists(gleanStartFilePath))
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.GleanStart, gleanStartFilePath);
            }
            else
            {
                // The device object itself fills the placeholder, so the message shows whatever
                // its ToString returns.
                DeviceLogger.DebugFormatted("No start glean script found for {0}", device);
            }

            if (gleanStopFilePath != null && File.Exists(gleanStopFilePath))
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.GleanStop, gleanStopFilePath);
            }
            else
            {
                DeviceLogger.DebugFormatted("No stop glean script found for {0}", device);
            }
        }

        /// <summary>
        /// Loads the Left and Right Plot, Strip and Flush scripts into slots 1 and 2, then the
        /// optional countdown, the four device scripts, glean scripts and settings, with no content
        /// requirements; the steps match LoadTwinHcgg.
        /// </summary>
        private List<ScriptValidationItem> LoadTwinBdsHcgg(TwinBdsHiCap device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(LeftPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 2, _scriptHelper.GetScriptPath(RightPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(LeftStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 2, _scriptHelper.GetScriptPath(RightStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(LeftFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftFlushScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 2, _scriptHelper.GetScriptPath(RightFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightFlushScriptFileName, ScriptsPath, result));

            // Same countdown rule as the other loaders: it is loaded only when found, and listed
            // only for results other than OK and IgnoredFileIntegrity.
            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }

        /// <summary>
        /// Twin counterpart of LoadSingleFHM: the six Left and Right cycle scripts and Calibration
        /// are resolved with the EvacuationTime requirement, the rest without it.
        /// </summary>
        private List<ScriptValidationItem> LoadTwinFHM(TwinH2 device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var reqs = new ScriptContentRequirements(new List<ScriptContentRequirement>
            {
                new ScriptContentRequirement("EvacuationTime", false)
            });

            var scriptFiles = new List<ScriptValidationItem>();

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(LeftPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 2, _scriptHelper.GetScriptPath(RightPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(LeftStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 2, _scriptHelper.GetScriptPath(RightStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(LeftFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftFlushScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 2, _scriptHelper.GetScriptPath(RightFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightFlushScriptFileName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }
            
            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            // The requirement is added only for Calibration among the device scripts, as in the
            // other H2 loaders.
            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result, reqs));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }

        /// <summary>
        /// Reached only when the device is not a TwinBdsHiCap, since that cast is tried first in
        /// LoadDevice; loads the same Left and Right set as the BDS twin loader.
        /// </summary>
        private List<ScriptValidationItem> LoadTwinHcgg(TwinHiCap device)
        {
            ScriptValidationResult result;
            SetupHelper.ValidateDefaultMoistureCurves(_moistureCurvePath, _defaultCurvesPath);

            var scriptFiles = new List<ScriptValidationItem>();

            // Like the other hardware loaders, this loader checks moisture curves before loading
            // its scripts.
            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, _scriptHelper.GetScriptPath(LeftPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 2, _scriptHelper.GetScriptPath(RightPlotScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightPlotScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 1, _scriptHelper.GetScriptPath(LeftStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Strip, 2, _scriptHelper.GetScriptPath(RightStripScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightStripScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 1, _scriptHelper.GetScriptPath(LeftFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(LeftFlushScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Flush, 2, _scriptHelper.GetScriptPath(RightFlushScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(RightFlushScriptFileName, ScriptsPath, result));

            var countdownScriptPath = _scriptHelper.GetScriptPath(CountdownScriptFileName, ScriptsPath, _defaultScriptsPath, true, out result);
            if (!string.IsNullOrEmpty(countdownScriptPath) && result != ScriptValidationResult.NotFound)
            {
                device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.PlotCountdown, countdownScriptPath);

                switch (result)
                {
                    case ScriptValidationResult.OK:
                    case ScriptValidationResult.IgnoredFileIntegrity:
                        break;
                    default:
                        scriptFiles.Add(new ScriptValidationItem(CountdownScriptFileName, ScriptsPath, result));
                        break;
                }
            }
            
            // Device scripts are loaded after all cycle scripts and the countdown, and each lookup
            // overwrites result before its own check.
            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Initialization, _scriptHelper.GetScriptPath(InitializationScriptFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(InitializationScriptFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.CollectionSetup, _scriptHelper.GetScriptPath(CollectionSetupFileName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CollectionSetupFileName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Calibration, _scriptHelper.GetScriptPath(CalibrationScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(CalibrationScriptName, ScriptsPath, result));

            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, _scriptHelper.GetScriptPath(TareScriptName, ScriptsPath, _defaultScriptsPath, false, out result));
            if (result != ScriptValidationResult.OK) scriptFiles.Add(new ScriptValidationItem(TareScriptName, ScriptsPath, result));

            // Users may have these already show them to the device.
            TryLoadGleanScripts(device);

            // The settings file is read last here, after every script and glean script has been
            // attached to the device.
            SetupHelper.LoadHM800Settings(HM800SettingsFileName, SettingsRoot, DefaultSettingsPath, device);
            return scriptFiles;
        }
        #endregion
    }
}
