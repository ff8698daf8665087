using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins.Services;
using IronPython.Compiler;
using IronPython.Compiler.Ast;
using IronPython.Modules;
using JS.Common;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Resources = ELBELIA.Plugins.Properties.Resources;
using ErrorEventArgs = ELBELIA.Devices.ErrorEventArgs;

namespace ELBELIA.Plugins.Scripting
{
    /// <summary>
    /// Represents a scripted plugin that executes Python scripts.
    /// </summary>
    public abstract class ScriptedPlugin : Device, IScriptable, ILocalizable, IMapDataConsumer, ICollectionAware, IKeyHandler, IDataStorer
    {
        #region Private Constants

        private const string DataPositionMemberName = "data_position";

        private const string DataExtractorMemberName = "data_extractor";

        private const string MapContextMemberName = "map_context";

        private const string IdentifiersMemberName = "identifiers";

        private readonly Dictionary<string, string> _settingVariableMap;

        private readonly List<DeviceProperty> _attachedSettings;

        private readonly List<string> _baseAssemblies = new List<string>
        {
            @"ELBELIA.Devices",
            @"WindowsBase",
            @"IronPython.Modules",
            @"ELBELIA.Plugins",
            @"ELBELIA.Alta.Core",
            @"System.Numerics",
            @"InputSimulator",
            @"JS.Common",
            @"JS.Common.Core"
        };

        private readonly ScriptDataModule.SimpleSettingsStore _settingsStore;

        private const string FileSearchFormat = "{0}.{1}";

        private const string HandleChangedSettingMethodName = "handle_changed_setting";

        private const string HandleKeyPressMethodName = "handle_key_press";

        // ReSharper disable MemberCanBePrivate.Local
        private const string RefreshSettingsMethodName = "refresh_settings";

        private const string SaveSettingMethodName = "save_settings";

        private const string SetDataPathMethodName = "set_data_path";

        private const string SetMapSettingStoreMethodName = "set_map_setting_store";

        private const string SetLocaleMethodName = "set_locale";

        private const string SetupForCollectMethodName = "setup_for_collect";

        // ReSharper restore MemberCanBePrivate.Local
        [System.ComponentModel.Localizable(false)]
        private readonly List<string> _imageExtensions = new List<string> {"jpg", "jpeg", "png", "bmp", "gif"};

        private readonly Dictionary<string, bool> _methodExistsMap = new Dictionary<string, bool>();

        private readonly string _name;

        private DataPosition _dataPosition;

        private IdentifierConfiguration _identifiers;

        private bool _initialized;

        private string _version;

        private IMapDataExtractor _extractor;

        private MapContext _mapContext;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the ScriptedPlugin class.
        /// </summary>
        /// <param name="pluginConfiguration">The plugin configuration.</param>
        /// <param name="scriptConfiguration">The script configuration.</param>
        protected ScriptedPlugin(PluginConfiguration pluginConfiguration, ScriptConfiguration scriptConfiguration) :
            base(pluginConfiguration.Logger)
        {
            PluginConfiguration = pluginConfiguration;
            ScriptConfiguration = scriptConfiguration;
            // The device name is the script file name without its extension, so renaming the file
            // renames the device.
            _name = Path.GetFileNameWithoutExtension(PluginConfiguration.GetAssemblyPath());
            if (string.IsNullOrEmpty(_name))
            {
                throw new InvalidOperationException(Resource.ScriptedPlugin_ScriptedPlugin_The_device_name_cannot_be_null_);
            }

            EngineWrapper = new PythonEngineWrapper();
            ScriptHeader = EngineWrapper.CreateHeader();
            _attachedSettings = new List<DeviceProperty>();
            _settingVariableMap = new Dictionary<string, string>();
            // The settings file lives under ConfigurationRoot/Settings. The directory is created
            // here because the store is built immediately afterwards.
            var settingsDir = Path.Combine(pluginConfiguration.ConfigurationRoot, "Settings");
            var settingsFile = Path.Combine(settingsDir, "settings.conf");
            //Create directory if it doesn't exist to create.
            if (!Directory.Exists(settingsDir))
            {
                Directory.CreateDirectory(settingsDir);
            }

            _settingsStore = new ScriptDataModule.SimpleSettingsStore(settingsFile);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="DataPosition"/> if any for the instance, else returns <c>null</c>.
        /// </summary>
        public DataPosition DataPosition
        {
            get
            {
                return _dataPosition;
            }
            set
            {
                // The script receives a wrapper rather than the DataPosition itself. ScriptScope
                // only exists after LoadPlugin, so setting this earlier throws.
                ScriptScope.SetVariable(DataPositionMemberName, value == null ? null : new ScriptDataPosition(value));
                _dataPosition = value;
            }
        }

        /// <inheritdoc />
        public override string ImagePath
        {
            get
            {
                if (PluginConfiguration.PluginRoot != null)
                {
                    var imagePath = FindImagePath();
                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        return imagePath;
                    }
                }

                // When no image is found, each get writes the embedded icon to a new temporary
                // file, so repeated reads create repeated files.
                var ret = Path.GetTempFileName();
                Resources.ScriptIcon.Save(ret);
                return ret;
            }
        }

        /// <summary>
        /// Gets the <see cref="IdentifierConfiguration"/> if any for the instance, else returns <c>null</c>.
        /// </summary>
        public IdentifierConfiguration Identifiers
        {
            get
            {
                return _identifiers;
            }
            set
            {
                // Same pattern as DataPosition: null clears the script variable, otherwise the
                // script sees a wrapper object. This requires LoadPlugin to have run.
                ScriptScope.SetVariable(IdentifiersMemberName, value == null ? null : new ScriptIdentifierConfiguration(value));
                _identifiers = value;
            }
        }

        /// <inheritdoc />
        public override string Name
        {
            get
            {
                return _name;
            }
        }

        /// <inheritdoc />
        public override string Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// Gets the <see cref="PythonEngineWrapper"/> instance associated with the plugin.
        /// </summary>
        public PythonEngineWrapper EngineWrapper { get; private set; }

        /// <summary>
        /// Gets the plugin configuration.
        /// </summary>
        public PluginConfiguration PluginConfiguration { get; private set; }

        /// <inheritdoc />
        public ScriptConfiguration ScriptConfiguration { get; private set; }

        /// <summary>
        /// Gets the <see cref="ScriptHeader"/> instance for the plugin.
        /// </summary>
        public ScriptHeader ScriptHeader { get; private set; }

        /// <summary>
        /// Gets the protected ScriptInstance property.
        /// </summary>
        protected dynamic ScriptInstance { get; private set; }

        /// <summary>
        /// Gets the <see cref="ScriptScope"/> instance for the plugin.
        /// </summary>
        protected ScriptScopeWrapper ScriptScope { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads the plugin referenced in the configuration.
        /// </summary>
        public virtual void LoadPlugin()
        {
            // Order matters. The engine gets its assemblies and module paths first, then the scope
            // is created and given host variables. The header runs next so its imports and aliases
            // exist before the plugin file executes. Only after that can the script class named in
            // the manifest be looked up and created.
            ConfigureEngine();
            ScriptScope = EngineWrapper.CreateScope();
            ConfigureScope();

            if (ScriptHeader != null)
            {
                // Passing false makes header and script failures throw out of LoadPlugin instead
                // of becoming error events, so a broken script never leaves a half-loaded device.
                WrapExecution(() => ScriptHeader.Execute(ScriptScope), false);
            }

            WrapExecution(
                () =>
                    EngineWrapper.CreateScriptSourceFromFile(PluginConfiguration.GetAssemblyPath())
                        .Execute(ScriptScope),
                false);
            // The script's top-level code runs before this directory is ensured to exist, so that
            // code must not depend on config_root existing on disk. The instance code that runs
            // afterwards can rely on it.
            if (!Directory.Exists(PluginConfiguration.ConfigurationRoot))
            {
                Directory.CreateDirectory(PluginConfiguration.ConfigurationRoot);
            }
            // This also runs initialize (only on the first call), reads the version and refreshes
            // settings, so the scope must be fully populated before this point.
            CreateScriptInstance();
        }

        /// <summary>
        /// Refreshes the settings for the device.
        /// </summary>
        public override void RefreshSettings()
        {
            // The file store reloads before the script hook runs, so refresh_settings sees the
            // values on disk. The base refresh runs last.
            _settingsStore.refresh();
            TryExecuteMethod(RefreshSettingsMethodName);
            base.RefreshSettings();
        }

        /// <summary>
        /// Save the settings for the device.
        /// </summary>
        public override void SaveSettings()
        {
            // The store is written before the script's save_settings hook, so the hook cannot
            // change what this call has already persisted.
            _settingsStore.save();
            TryExecuteMethod(SaveSettingMethodName);
            base.SaveSettings();
        }

        /// <summary>
        /// Adds the specified path to the script engines module search paths.
        /// </summary>
        /// <param name="path">The path to add to the module search paths.</param>
        public void AddModulePath(string path)
        {
            EngineWrapper.AddModulePath(path);
        }

        /// <summary>
        /// Delays the device for a specified amount of time.
        /// </summary>
        /// <remarks>
        /// Previously it was possible to call the <see cref="System.Threading.Thread.Sleep"/> directly,
        /// but that stopped working after updating the engines distribution. The experts at the IronPython
        /// forums said it was a security issue and gave this recommendation to work around it.
        /// </remarks>
        /// <param name="millisecondsTimeout">The amount of time in milliseconds to delay for.</param>
        public void Delay(int millisecondsTimeout)
        {
            // Scripts call this through the delay alias. It blocks the calling thread.
            Thread.Sleep(millisecondsTimeout);
        }

        /// <summary>
        /// Handles the pressing of a key by the user while the device is active.
        /// </summary>
        /// <param name="key">The key that has been pressed.</param>
        /// <param name="modifierKeys">Any modifier keys that were pressed as well.</param>
        public void HandleKeyPress(Key key, ModifierKeys modifierKeys)
        {
            TryExecuteMethod(HandleKeyPressMethodName, key, modifierKeys);
        }

        /// <summary>
        /// Raises an error so that users interacting with the scripts can be made aware of errors that occur.
        /// </summary>
        /// <param name="message">The message to describe the cause and nature of the error.</param>
        public void RaiseScriptError(string message)
        {
            // Script errors cannot be aborted or retried, so they only inform the user.
            RaiseErrorOccurred(new ErrorEventArgs(message) {CanAbort = false, CanRetry = false});
        }

        /// <summary>
        /// Raises a warning so that users interacting with the scripts can be made aware of warnings that occur.
        /// </summary>
        /// <param name="message">The message to describe the cause and nature of the warning.</param>
        public void RaiseScriptWarning(string message)
        {
            RaiseWarningOccurred(new WarningEventArgs(message));
        }

        /// <summary>
        /// Attaches the specified member as a device property represented by a diagnostic, <c>IScriptSetting</c>, and a <c>IDataSource</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="propertyValueMetadata">The <see cref="DevicePropertyValueMetadata"/> for the property.</param>
        /// <param name="diagnosticsGroupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptDataSource<T>(string variableName, string propertyName,
                                                DevicePropertyMetadata propertyMetadata,
                                                DevicePropertyValueMetadata propertyValueMetadata,
                                                params DevicePropertyGrouping[] diagnosticsGroupings)
        {
            var property = RegisterScriptProperty<T>(variableName, propertyName, propertyMetadata, propertyValueMetadata);
            //Make it an IDataSource
            property.AsDataSource();
            //Make it an IDiagnostic
            if (diagnosticsGroupings != null)
            {
                foreach (var diagGrouping in diagnosticsGroupings)
                {
                    // Each grouping is applied in its own call, so a property listed in several
                    // diagnostic categories is registered once per category.
                    property.AsDiagnostic(new DevicePropertyGrouping[] { diagGrouping });
                }
            }
        }

        /// <summary>
        /// Attaches the specified member as a device property represented by a diagnostic, <c>IScriptSetting</c>, and a <c>IDataSource</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="propertyValueMetadata">The <see cref="DevicePropertyValueMetadata"/> for the property.</param>
        /// <param name="diagnosticsGroupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptDataSourceSafe<T>(string variableName, string propertyName,
                                                DevicePropertyMetadata propertyMetadata,
                                                DevicePropertyValueMetadata propertyValueMetadata,
                                                params DevicePropertyGrouping[] diagnosticsGroupings)
        {
            // The Safe variants are what the header binds for scripts. They currently forward
            // unchanged.
            RegisterScriptDataSource<T>(variableName, propertyName, propertyMetadata,
                propertyValueMetadata, diagnosticsGroupings);
        }

        /// <summary>
        /// Attaches the specified member as a device property represented by a diagnostic, <c>IScriptSetting</c>, and a <c>IDataSource</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="dependentPropertyName">The name of the property to depend on.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="propertyValueMetadata">The <see cref="DevicePropertyValueMetadata"/> for the property.</param>
        /// <param name="diagnosticsGroupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptDependency<T>(string variableName, string propertyName,
                                                string dependentPropertyName,
                                                DevicePropertyMetadata propertyMetadata,
                                                DevicePropertyValueMetadata propertyValueMetadata,
                                                params DevicePropertyGrouping[] diagnosticsGroupings)
        {
            var property = RegisterScriptProperty<T>(variableName, propertyName, propertyMetadata, propertyValueMetadata);
            //Make it an IDataSource
            property.AsDependency(GetProperty(dependentPropertyName));
            //Make it an IDiagnostic
            if (diagnosticsGroupings != null)
            {
                foreach (var diagGrouping in diagnosticsGroupings)
                {
                    property.AsDiagnostic(new DevicePropertyGrouping[] { diagGrouping });
                }
            }
        }

        /// <summary>
        /// Attaches the specified member as a device property represented by a diagnostic, <c>IScriptSetting</c>, and a <c>IDataSource</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="dependentPropertyName">The name of the property to depend on.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="propertyValueMetadata">The <see cref="DevicePropertyValueMetadata"/> for the property.</param>
        /// <param name="diagnosticsGroupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptDependencySafe<T>(string variableName, string propertyName,
                                                string dependentPropertyName,
                                                DevicePropertyMetadata propertyMetadata,
                                                DevicePropertyValueMetadata propertyValueMetadata,
                                                params DevicePropertyGrouping[] diagnosticsGroupings)
        {
            RegisterScriptDependency<T>(variableName, propertyName, dependentPropertyName,
                propertyMetadata, propertyValueMetadata, diagnosticsGroupings);
        }

        /// <summary>
        /// Attaches the specified member as a settings property.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="groupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptSetting<T>(string variableName, string propertyName, DevicePropertyMetadata propertyMetadata,
                                             params DevicePropertyGrouping[] groupings)
        {
            RegisterScriptSetting<T>(variableName, propertyName, propertyMetadata, null, groupings);
        }

        /// <summary>
        /// Attaches the specified member as a settings property.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="propertyValueMetadata">The <see cref="DevicePropertyValueMetadata"/> for the property.</param>
        /// <param name="groupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptSetting<T>(string variableName, string propertyName, DevicePropertyMetadata propertyMetadata,
                                             DevicePropertyValueMetadata propertyValueMetadata, params DevicePropertyGrouping[] groupings)
        {
            var property = RegisterScriptProperty<T>(variableName, propertyName, propertyMetadata, propertyValueMetadata);
            if (groupings != null)
            {
                foreach (var groupingCategory in groupings)
                {
                    // Each grouping is passed in its own call, so one property can appear under
                    // several setting categories. A null or empty groupings array leaves the
                    // property registered but not exposed as a setting.
                    property.AsSetting(new DevicePropertyGrouping[] { groupingCategory });
                }
            }
        }

        /// <summary>
        /// Attaches the specified member as a settings property.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="propertyMetadata">The <see cref="DevicePropertyMetadata"/> for the property.</param>
        /// <param name="propertyValueMetadata">The <see cref="DevicePropertyValueMetadata"/> for the property.</param>
        /// <param name="groupings">The <see cref="CategoryInfo"/> for the property. Each property can be a member
        /// of more than one category though!</param>
        public void RegisterScriptSettingSafe<T>(string variableName, string propertyName, DevicePropertyMetadata propertyMetadata,
                                             DevicePropertyValueMetadata propertyValueMetadata, params DevicePropertyGrouping[] groupings)
        {
            RegisterScriptSetting<T>(variableName, propertyName, propertyMetadata, propertyValueMetadata, groupings);
        }

        /// <summary>
        /// Sets the <see cref="DataPosition"/> for the map storer to use when logging data.
        /// </summary>
        /// <param name="path">The specified path.</param>
        public void SetDataPath(string path)
        {
            TryExecuteMethod(SetDataPathMethodName, path);
        }

        /// <summary>
        /// Sets the <see cref="IMapSettingStore"/> for the plugin to reading mapping related settings from.
        /// </summary>
        /// <param name="settingStore">The setting store to read mapping related settings from.</param>
        public virtual void SetMapSettingStore(IMapSettingStore settingStore)
        {
            TryExecuteMethod(SetMapSettingStoreMethodName, settingStore);
        }

        /// <summary>
        /// Sets the locale that should be used for displaying data.
        /// </summary>
        /// <param name="localeName">The specified name of the locale.</param>
        public void SetLocale(string localeName)
        {
            TryExecuteMethod(SetLocaleMethodName, localeName);
        }

        /// <summary>
        /// Performs any preparation necessary prior to a collection operation.
        /// </summary>
        public void SetupForCollect()
        {
            TryExecuteMethod(SetupForCollectMethodName);
        }

        /// <summary>
        /// Sets the value of the <see cref="DeviceProperty"/> with the provided name, if it exists.
        /// </summary>
        /// <param name="propertyName">The name of the <see cref="DeviceProperty"/>.</param>
        /// <param name="value">Value of the device property</param>
        public void UpdateProperty(string propertyName, object value)
        {
            var property = GetProperty(propertyName);
            if (property == null)
            {
                return;
            }

            property.SetValue(value);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Configures the scripting engine in preparation for the creation of an <see cref="ScriptScope"/>.
        /// </summary>
        protected virtual void ConfigureEngine()
        {
            LoadAssemblies();
            EngineWrapper.AddModulePath(ScriptConfiguration.ScriptDirectory);
            foreach (var path in ScriptConfiguration.ModulePaths)
            {
                EngineWrapper.AddModulePath(path);
            }

            // Each line becomes part of the header executed before the script. The scriptutil and
            // scriptdata imports resolve through the module paths added above.
            ScriptHeader.Add("from System.Windows.Input import Key, ModifierKeys");
            ScriptHeader.Add("from ELBELIA.Devices.Scripting import CycleScriptType, DeviceScriptStatus");
            ScriptHeader.Add("from ELBELIA.Devices.DeviceProperties import *");
            ScriptHeader.Add("from ELBELIA.Devices.Actuators import *");
            ScriptHeader.Add("from ELBELIA.Devices import *");
            ScriptHeader.Add("from ELBELIA.Plugins import *");
            ScriptHeader.Add("import json");
            ScriptHeader.Add("from WindowsInput import VirtualKeyCode, InputSimulator");
            ScriptHeader.Add("from scriptutil import *");
            ScriptHeader.Add("from scriptdata import *");
            ScriptHeader.Add("register_setting = script_host.RegisterScriptSettingSafe");
            ScriptHeader.Add("register_data_source = script_host.RegisterScriptDataSourceSafe");
            ScriptHeader.Add("register_dependency = script_host.RegisterScriptDependencySafe");
            ScriptHeader.Add("register_property = script_host.RegisterScriptProperty");
            ScriptHeader.Add("raise_error = script_host.RaiseScriptError");
            ScriptHeader.Add("raise_warning = script_host.RaiseScriptWarning");
            ScriptHeader.Add("update_property = script_host.UpdateProperty");
            ScriptHeader.Add("simulate_text_entry = InputSimulator.SimulateTextEntry");
            ScriptHeader.Add("simulate_key_down = InputSimulator.SimulateKeyDown");
            ScriptHeader.Add("delay = script_host.Delay");
            ScriptHeader.Add("simulate_remote_enter = Simulation.PressRemoteEnter");

            // The per-script header is appended last, so it can override the aliases defined
            // before it.
            ScriptHeader.Add(ScriptConfiguration.Header);
            // The plugin root is added after the header lines are built. It is still in place
            // before the header executes in LoadPlugin.
            AddModulePath(PluginConfiguration.PluginRoot);
        }

        /// <summary>
        /// Configures the scope with optional initialization parameters for the plugin.
        /// </summary>
        protected virtual void ConfigureScope()
        {
            // The header binds register_setting, raise_error, delay and the other helpers as
            // members of script_host, so this variable must exist before the header executes.
            WrapExecution(() => ScriptScope.SetVariable(@"script_host", this), false);
            WrapExecution(() => ScriptScope.SetVariable(@"logger", Logger), false);
            WrapExecution(() => ScriptScope.SetVariable(@"settings", _settingsStore), false);
            WrapExecution(() => ScriptScope.SetVariable(@"plugin_root", PluginConfiguration.PluginRoot), false);
            // Each variable is set separately so a failure shows which one. With false the
            // exception is thrown, so a failed binding stops LoadPlugin before the script file
            // runs.
            WrapExecution(() => ScriptScope.SetVariable(@"config_root", PluginConfiguration.ConfigurationRoot), false);
        }

        /// <summary>
        /// Gets the <see cref="ScriptScope"/> instance associated with the device.
        /// </summary>
        protected virtual object GetScriptInstance()
        {
            // The manifest names the Python class. Calling it with no arguments constructs the
            // instance, so the class constructor must take no required parameters.
            dynamic result = ScriptScope.GetVariable(PluginConfiguration.PluginManifest.ScriptClassName);
            return result();
        }

        /// <summary>
        /// Gets the specified variable from the specified multi-scope object.
        /// </summary>
        /// <typeparam name="T">The type of the generic variable.</typeparam>
        /// <param name="scope">The scope to obtain the variable from.</param>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The variable when it is found; otherwise, the default value of <typeparamref name="T"/>.</returns>
        protected virtual T GetVariable<T>(ScriptScope scope, string name)
        {
            // A missing variable, or one that cannot be converted, yields default(T) instead of
            // throwing.
            return scope.TryGetVariable<T>(name, out T value) ? value : default(T);
        }

        /// <summary>
        /// Registers a script member as a device property.
        /// </summary>
        /// <typeparam name="T">The type of the value contained in the member.</typeparam>
        /// <param name="variableName">The name of the member to attach.</param>
        /// <param name="propertyName">The name of the property to represent the member with.</param>
        /// <param name="propertyMetadata">The metadata to assign to the property.</param>
        /// <param name="propertyValueMetadata">The value metadata to assign to the property.</param>
        /// <returns><see cref="DeviceProperty"/> instance that was created.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <paramref name="variableName"/> is <c>null</c> or empty.</exception>
        protected virtual DeviceProperty RegisterScriptProperty<T>(string variableName, string propertyName,
                                                                   DevicePropertyMetadata propertyMetadata,
                                                                   DevicePropertyValueMetadata propertyValueMetadata)
        {
            if (string.IsNullOrEmpty(variableName))
            {
                throw new ArgumentNullException(nameof(variableName));
            }
            var property = RegisterDetachedProperty<T>(propertyName, propertyMetadata, propertyValueMetadata);
            // Dictionary.Add throws if a property name is registered twice, and it does so after
            // the property was already registered, so duplicate names fail partway through.
            _settingVariableMap.Add(property.Name, variableName);
            _attachedSettings.Add(property);

            // The handler is subscribed before the initial value is pushed, so SetValue below can
            // write the same value back to the script and call handle_changed_setting during
            // registration.
            property.ValueReceived += WhenSettingValueChanges;

            // RegisterScriptProperty needs ScriptInstance to be set. When registration is called
            // from the script's constructor, the instance is still null and no initial value is
            // read.
            if (EngineWrapper.TryGetMember(ScriptInstance, variableName, out object value))
            {
                property.SetValue(value);
            }

            return property;
        }

        /// <summary>
        /// Retrieves the version of the device from the dependent script.
        /// </summary>
        /// <param name="scope">Thes script scope to operator against.</param>
        protected virtual void ValidateScript(ScriptScopeWrapper scope)
        {
            // This throws if the script instance has no version attribute.
            WrapExecution(() => { _version = ScriptInstance.version; }, false);
        }

        /// <inheritdoc />
        protected override void DisableDevice()
        {
            //Do nothing
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached so disposed properties no longer push values into the
                // script instance.
                foreach (var attachedSettingProperty in _attachedSettings)
                {
                    attachedSettingProperty.ValueReceived -= WhenSettingValueChanges;
                }
                _attachedSettings.Clear();
                _settingVariableMap.Clear();
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override bool EnableDevice()
        {
            return true;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ScriptInstance"/>.
        /// </summary>
        protected void CreateScriptInstance()
        {
            //Empty method cache incase the class is already in place
            _methodExistsMap.Clear();
            //Get an instance of the scripto type
            ScriptInstance = GetScriptInstance();
            //Initialize the script if it hasn't already been
            if (!_initialized)
            {
                // This runs outside WrapExecution, so an exception from initialize propagates
                // directly and _initialized stays false. A later call would retry initialize.
                EngineWrapper.ExecuteAndWrapPython(() => ScriptInstance.initialize());
                _initialized = true;
            }
            // ValidateScript reads the version from ScriptInstance. The null check below comes
            // after both this and initialize, so a null instance fails inside those calls before
            // reaching the check.
            ValidateScript(ScriptScope);

            if (ScriptInstance == null)
            {
                throw new InvalidOperationException(Resource.ScriptedPlugin_CreateScriptInstance_Unable_to_instantiate_device);
            }
            // The store is reloaded and the script's refresh_settings hook runs once the instance
            // exists, so the first settings read happens with live script state.
            RefreshSettings();
        }

        /// <summary>
        /// Executes the specified method within the underlying <see cref="ScriptScope"/>.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="raiseErrorInsteadOfThrowing">
        /// <c>true</c> to raise an error event instead of throwing an exception, else
        /// <c>false</c> to have it throw.
        /// </param>
        /// <exception cref="IndexOutOfRangeException">Thrown when the method cannot be found.</exception>
        /// <param name="parameters">The list of optional parameters to include while executing the method.</param>
        protected object ExecuteMethod(string methodName, bool raiseErrorInsteadOfThrowing = false, params object[] parameters)
        {
            object returnValue = null;
            WrapExecution(() => returnValue = EngineWrapper.InvokeMember(ScriptInstance, methodName, parameters), raiseErrorInsteadOfThrowing);
            return returnValue;
        }

        /// <summary>
        /// Executes the specified method within the underlying <see cref="ScriptScope"/>.
        /// </summary>
        /// <typeparam name="T">The type for the return method.</typeparam>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="raiseErrorInsteadOfThrowing">
        /// <c>true</c> to raise an error event instead of throwing an exception, else
        /// <c>false</c> to have it throw.
        /// </param>
        /// <param name="parameters">The list of optional parameters to include while executing the method.</param>
        /// <exception cref="IndexOutOfRangeException">Thrown when the method cannot be found.</exception>
        protected T ExecuteMethod<T>(string methodName, bool raiseErrorInsteadOfThrowing, params object[] parameters)
        {
            object returnValue = null;
            WrapExecution(() => returnValue = EngineWrapper.InvokeMember(ScriptInstance, methodName, parameters), raiseErrorInsteadOfThrowing);
            // The (T) cast is an unboxing or reference cast. A script returning a different
            // numeric type than T, for example a Python int when T is double, throws
            // InvalidCastException here.
            return (T)returnValue;
        }

        /// <summary>
        /// Attempts to execute the plugins method with the specific method name and parameters if they exist.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="parameters">The optional parameters to include while executing the named method.</param>
        /// <returns><c>True</c> when the method was found and execute or <c>false</c> when the method
        /// doesn't exist in the script.</returns>
        protected bool TryExecuteMethod(string methodName, params object[] parameters)
        {
            return TryExecuteMethod(methodName, out object returnValue, parameters);
        }

        /// <summary>
        /// Attempts to execute the plugins method with the specific method name and parameters if they exist.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="returnValue">The return value of the method, when it exists.</param>
        /// <param name="parameters">The optional parameters to include while executing the named method.</param>
        /// <returns><c>True</c> when the method was found and execute or <c>false</c> when the method
        /// doesn't exist in the script.</returns>
        protected bool TryExecuteMethod(string methodName, out object returnValue, params object[] parameters)
        {
            bool methodExists;
            // A method's existence is looked up once per name and cached. Methods added to the
            // instance later are not seen until CreateScriptInstance clears the cache.
            if (!_methodExistsMap.ContainsKey(methodName))
            {
                methodExists = EngineWrapper.TryGetMember(ScriptInstance, methodName, out object _);
                _methodExistsMap.Add(methodName, methodExists);
            }
            else
            {
                methodExists = _methodExistsMap[methodName];
            }
            if (methodExists)
            {
                // Passing true means script exceptions are logged and raised as device error
                // events, and the result stays null. Callers get true even when the method failed
                // while running.
                returnValue = ExecuteMethod(methodName, true, parameters);
            }
            else
            {
                returnValue = null;
                // Every call to a missing hook logs a warning, not just the first, because the
                // cache stores only existence.
                LogMissingMethod(methodName);
            }
            return methodExists;
        }

        /// <summary>
        /// Attempts to execute the plugins method with the specific method name and parameters if they exist.
        /// </summary>
        /// <typeparam name="T">The type for the return method.</typeparam>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="returnValue">The return value of the method, when it exists.</param>
        /// <param name="parameters">The optional parameters to include while executing the named method.</param>
        /// <returns><c>True</c> when the method was found and execute or <c>false</c> when the method
        /// doesn't exist in the script.</returns>
        protected bool TryExecuteMethod<T>(string methodName, out T returnValue, params object[] parameters)
        {
            bool methodExists;
            if (!_methodExistsMap.ContainsKey(methodName))
            {
                methodExists = EngineWrapper.TryGetMember(ScriptInstance, methodName, out object _);
                _methodExistsMap.Add(methodName, methodExists);
            }
            else
            {
                methodExists = _methodExistsMap[methodName];
            }
            if (methodExists)
            {
                // If the method fails, returnValue stays null and the cast to T throws for
                // non-nullable value types, so this path can still throw despite error raising
                // being on.
                returnValue = ExecuteMethod<T>(methodName, true, parameters);
            }
            else
            {
                returnValue = default(T);
                LogMissingMethod(methodName);
            }
            return methodExists;
        }

        /// <summary>
        /// Trys to get a variable from the specified scopes.
        /// </summary>
        /// <typeparam name="T">The expected return type.</typeparam>
        /// <param name="scope">The scope to operate against.</param>
        /// <param name="name">The name of the variable to read.</param>
        /// <returns>
        /// The variable cast as the expected return <c>type</c>.
        /// </returns>
        /// <exception cref="DeviceLoadException">
        /// Thrown when the <paramref name="name"/> does not exist in the 
        /// specified <paramref name="scope"/> or any of the related scopes.
        /// </exception>
        protected T TryGetMethod<T>(ScriptScope scope, string name)
        {
            try
            {
                // Any failure, including a type conversion failure, is reported as a missing
                // method of the script file.
                return scope.GetVariable<T>(name);
            }
            catch (Exception ex)
            {
                throw new DeviceLoadException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ScriptedPlugin_TryGetMethod_The__0__method_could_not_be_found_in_the__1__script_, name, PluginConfiguration.GetAssemblyPath()), ex);
            }
        }

        /// <summary>
        /// Wraps the execution of an action so that it can be recovered from and not crash the application.
        /// </summary>
        /// <param name="action">The action that is being performed.</param>
        /// <param name="raiseErrorInsteadOfThrowing"><c>true</c> to raise an error event instead of throwing an exception, else
        /// <c>false</c> to have it throw.</param>
        protected void WrapExecution(Action action, bool raiseErrorInsteadOfThrowing = false)
        {
            try
            {
                EngineWrapper.ExecuteAndWrapPython(action);
            }
            catch (Exception ex)
            {
                // With raising on, the exception is logged and becomes a non-abortable,
                // non-retryable device error, and execution continues after the call.
                if (raiseErrorInsteadOfThrowing)
                {
                    Logger.Error(ex.Message, ex);
                    RaiseErrorOccurred(new ErrorEventArgs(string.Format(CultureInfo.InvariantCulture,
                        Resource.ScriptedPlugin_WrapExecution_An_error_occurred_while_executing_a_script_action_on_the__0__device_, Name), ex)
                    { CanAbort = false, CanRetry = false });
                }
                else
                {
                    throw;
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Attempts to find an appropriate image to use as the display image for the device.
        /// </summary>
        /// <returns>A string containing the path if one is found; otherwise, <c>null</c>.</returns>
        private string FindImagePath()
        {
            foreach (var s in _imageExtensions)
            {
                var extension = "*." + s;
                //Check in the plugin root
                var paths = Directory.GetFiles(PluginConfiguration.PluginRoot, extension);
                if (paths.Length > 0)
                {
                    if (paths.Length > 1)
                    {
                        foreach (var result in paths)
                        {
                            // When several files share an extension, the first one whose path
                            // contains the device name wins; otherwise the first file listed is
                            // used. Extensions are tried in list order, so any jpg beats any png.
                            if (result.Contains(Name))
                            {
                                return result;
                            }
                        }
                    }
                    return paths[0];
                }

                // The Resources folder is checked per extension only after the root has no match
                // for that extension.
                if (Directory.Exists(Path.Combine(PluginConfiguration.PluginRoot, @"Resources")))
                {
                    paths = Directory.GetFiles(Path.Combine(PluginConfiguration.PluginRoot, @"Resources"), extension);
                    if (paths.Length > 0)
                    {
                        return paths[0];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Attempts to find an appropriate image to use as the display image for the device.
        /// </summary>
        /// <returns>The image if one is found; otherwise, <c>null</c>.</returns>
        protected internal Bitmap FindImage()
        {
            // Looks for files named PluginName.extension in extension order and loads the first
            // match. The Bitmap keeps the file open until it is disposed.
            return _imageExtensions.Select(imageExtension => PluginConfiguration.FileSystem.Directory.GetFiles(PluginConfiguration.PluginRoot, string.Format(FileSearchFormat, PluginConfiguration.PluginManifest.PluginName, imageExtension))).Where(images => images.Length > 0).Select(images => (Bitmap)Image.FromFile(images[0])).FirstOrDefault();
        }

        /// <summary>
        /// Loads assemblies as defined in the configuration.
        /// </summary>
        private void LoadAssemblies()
        {
            var appDomainAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            var loadedAssemblies = new List<System.Reflection.Assembly>();
            var unloadedAssemblies = new List<string>();
            // Union removes duplicate names. Assemblies already in the AppDomain are passed as
            // objects so the loaded copy is reused; the rest are loaded by name.
            foreach (var assemblyName in _baseAssemblies.Union(ScriptConfiguration.Assemblies))
            {
                var appDomainAssembly = appDomainAssemblies.FirstOrDefault(a => a.GetName().Name == assemblyName);
                if (appDomainAssembly != null)
                {
                    loadedAssemblies.Add(appDomainAssembly);
                }
                else
                {
                    unloadedAssemblies.Add(assemblyName);
                }
            }

            foreach (var assembly in loadedAssemblies)
            {
                EngineWrapper.LoadAssembly(assembly);
            }

            foreach (var assemblyName in unloadedAssemblies)
            {
                EngineWrapper.LoadAssembly(assemblyName);
            }
        }

        /// <summary>
        /// Logs the specified missing method on the scriptable device.
        /// </summary>
        /// <param name="method"> The name of the method to log. </param>
        private void LogMissingMethod(string method)
        {
            Logger.WarnFormatted(CultureInfo.InvariantCulture,
                "Method {0} does not exist in {1} script.", method, Name);
        }

        /// <summary>
        /// Updates the associated script member when the setting is changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The related event arguments.</param>
        private void WhenSettingValueChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            var property = sender as DeviceProperty;
            if (property == null)
            {
                return;
            }
            if (_settingVariableMap.ContainsKey(property.Name))
            {
                // This pushes the new value into the script member named at registration, then
                // notifies the script. The member is therefore already updated when
                // handle_changed_setting runs.
                EngineWrapper.SetMember(ScriptInstance, _settingVariableMap[property.Name], e.Value);
            }

            TryExecuteMethod(HandleChangedSettingMethodName, property.Name);
        }

        #endregion

        /// <inheritdoc />
        public IMapDataExtractor Extractor
        {
            get
            {
                return _extractor;
            }
            set
            {
                // The script sees the extractor only through this wrapper. This setter also
                // requires ScriptScope, which is created in LoadPlugin.
                ScriptScope.SetVariable(DataExtractorMemberName, value == null ? null : new ScriptMapDataExtractor(value));
                _extractor = value;
            }
        }

        /// <inheritdoc />
        public MapContext MapContext
        {
            get
            {
                return _mapContext;
            }
            set
            {
                // The script receives a ScriptMapContext wrapper. A null value clears the
                // data_extractor-style variable map_context to None in the script.
                ScriptScope.SetVariable(MapContextMemberName, value == null ? null : new ScriptMapContext(value));
                _mapContext = value;
            }
        }
    }
}
