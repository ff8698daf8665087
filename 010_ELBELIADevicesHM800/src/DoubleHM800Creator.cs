/*
 * Builds and owns a two-sided grain gage on one CAN connection, with a separate moisture curve,
 * settings manager, harvest setup and calibrator provider for each side, and publishes them as
 * plugin services. CreatePlugin must run first, because it fills the properties and fields that
 * the other members read. While the device is enabled, the creator watches the command executors
 * of each side's modules. When connecting fails on module communication, it sorts the failed
 * modules by side and asks the user whether to move node IDs or open the node ID configurator,
 * then blocks the connecting thread until that choice is finished. Derived classes supply only the
 * per-side builders.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     Provides the ELBELIA-800 plugin for the Double ELBELIA-800 implementations.
    ///
    ///     This class is abstract because the ELBELIA-800 options use the same modules but different sets of software for the ELBELIA-800
    /// </summary>
    public abstract class DoubleHM800Creator : IPluginCreator
    {
        /// <summary>
        /// Shared by both calibrator providers and passed through unchanged; DoubleHiCapCreator,
        /// for example, gives two calibration configurations here.
        /// </summary>
        private readonly Tuple<string, string, string>[] _calibratorConfigs;
        private readonly string _imageFileName;
        private readonly bool _isH2Device;
        /// <summary>
        /// Starts unsignalled, and each Set releases one WaitOne and resets itself. Every answer
        /// path to a connection prompt therefore calls Set, otherwise the connecting thread would
        /// stay blocked.
        /// </summary>
        private readonly AutoResetEvent _connectionResponseEvent = new AutoResetEvent(false);
        private readonly List<Type> _multipleModules = new List<Type>();
        private PluginConfiguration _configuration;
        private IReadOnlyDictionary<string, object> _configurationData;
        private IHarvestSetup _leftHarvestSetup;
        private IHarvestSetup _rightHarvestSetup;
        private DoubleSettingsProvider _settingsProvider;


        /// <summary>
        /// </summary>
        /// <param name="imageFileName"></param>
        [Localizable(false)]
        protected DoubleHM800Creator(string imageFileName, bool isH2Device, params Tuple<string, string, string>[] calibratorConfigs)
        {
            _isH2Device = isH2Device;
            _calibratorConfigs = calibratorConfigs;
            _imageFileName = imageFileName;
        }



        /// <summary>
        /// Both settings managers are set by CreatePlugin, are null before it, and are read per
        /// side by DoubleDeviceSetting.
        /// </summary>
        public HM800SettingsManager RightSettingsManager { get; private set; }
        public HM800SettingsManager LeftSettingsManager { get; private set; }
        /// <summary>
        /// Gets the left moisture curve.
        /// </summary>
        /// <value>
        /// The left moisture curve.
        /// </value>
        public HM800MoistureCurveConfigurable LeftMoistureCurveConfigurable { get; private set; }

        /// <summary>
        /// Gets the right moisture curve.
        /// </summary>
        /// <value>
        /// The right moisture curve.
        /// </value>
        public HM800MoistureCurveConfigurable RightMoistureCurveConfigurable { get; private set; }

        /// <summary>
        ///     Gets the launch configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public PluginConfiguration Configuration => _configuration;

        /// <summary>
        ///     Gets the service provider is given to us when we enable the plugin.
        /// </summary>
        /// <value>The service provider.</value>
        public IApplicationServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        ///     Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public DoubleGrainGage Device { get; private set; }

        /// <summary>
        /// Gets the left calibration provider.
        /// </summary>
        /// <value>
        /// The left calibration provider.
        /// </value>
        /// <remarks>
        /// Available only after <see cref="CreatePlugin"/> is called.
        /// </remarks>
        public HM800CalibratorProvider LeftCalibrationProvider { get; private set; }

        /// <summary>
        /// Gets the right calibration c.
        /// </summary>
        /// <value>
        /// The right calibration c.
        /// </value>
        /// <remarks>
        /// Available only after <see cref="CreatePlugin"/> is called.
        /// </remarks>
        public HM800CalibratorProvider RightCalibrationProvider { get; private set; }

        /// <summary>
        ///     Gets the image path.
        /// </summary>
        /// <value>The image path.</value>
        public string ImagePath => Configuration == null ? null : Path.Combine(Configuration.PluginRoot, @"Resources", $"{_imageFileName}.png");

        /// <summary>
        /// Creates the plugin.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>IEnableable.</returns>
        public IEnableable CreatePlugin(PluginConfiguration configuration)
        {
            // The configuration and service provider are replaced on every call. The device and
            // its per-side objects below are built only while Device is null, so a repeat call
            // returns the same device with the new configuration.
            _configuration = configuration;
            ServiceProvider = configuration.ApplicationServiceProvider;

            // After DestroyPlugin sets Device to null, the next call builds everything again.
            if (Device == null)
            {
                // One CAN communication object is shared by both sides through the
                // DoubleGrainGage.
                var communication = new CanCommunication(configuration.Logger);
                Device = new DoubleGrainGage(communication, GetLeftBuilder(), GetRightBuilder(), configuration.Logger);
                // Each H2 side gets the H2 setup before it is used, as the single H2 creators give it.
                (Device.LeftGrainGage as H2LegacyDevice)?.SetupH2Device();
                (Device.RightGrainGage as H2LegacyDevice)?.SetupH2Device();

                // Each side keeps its configuration in its own subfolder; the left curves, for
                // example, end up in root\Left\Curves.
                var leftConfigPath = Path.Combine(Configuration.ConfigurationRoot, "Left");
                var rightConfigPath = Path.Combine(Configuration.ConfigurationRoot, "Right");

                LeftMoistureCurveConfigurable = new HM800MoistureCurveConfigurable(Device.LeftGrainGage, Path.Combine(leftConfigPath, "Curves"));
                // The curve is attached to the device before the settings manager and harvest
                // setup are built from it.
                Device.LeftGrainGage.MoistureCurveConfigurable = LeftMoistureCurveConfigurable;

                LeftSettingsManager = new HM800SettingsManager(
                    new HM800DeviceLoader(Device.LeftGrainGage, Configuration.PluginRoot, leftConfigPath, Configuration.Logger, new DiagnosticLogger()),
                    LeftMoistureCurveConfigurable);

                // Uses the loader of the settings manager just created, so that manager is built
                // first; the last argument is true for the left side and false for the right.
                _leftHarvestSetup = new HM800HarvestSetup(Device.LeftGrainGage, LeftMoistureCurveConfigurable, configuration.ApplicationServiceProvider, LeftSettingsManager.Loader, true);

                RightMoistureCurveConfigurable = new HM800MoistureCurveConfigurable(Device.RightGrainGage, Path.Combine(rightConfigPath, "Curves"));
                Device.RightGrainGage.MoistureCurveConfigurable = RightMoistureCurveConfigurable;

                RightSettingsManager = new HM800SettingsManager(
                    new HM800DeviceLoader(Device.RightGrainGage, Configuration.PluginRoot, rightConfigPath, Configuration.Logger, new DiagnosticLogger()),
                    RightMoistureCurveConfigurable);

                _rightHarvestSetup = new HM800HarvestSetup(Device.RightGrainGage, RightMoistureCurveConfigurable, configuration.ApplicationServiceProvider, RightSettingsManager.Loader, false);

                // Built after both sides are set up, because its panel items read Device and the
                // per-side properties from this creator.
                _settingsProvider = new DoubleSettingsProvider(Device, this, configuration.ApplicationServiceProvider.GetService<IViewFactory>(), configuration.ApplicationServiceProvider.GetService<JS.Common.Logging.ILogger>());

                LeftCalibrationProvider = new HM800CalibratorProvider(Device.LeftGrainGage, configuration.Logger, configuration.PluginRoot, _calibratorConfigs);
                RightCalibrationProvider = new HM800CalibratorProvider(Device.RightGrainGage, configuration.Logger, configuration.PluginRoot, _calibratorConfigs);

                // ConnectFailed drives the user prompts; Enabling and Disabled add and remove the
                // command watchers.
                Device.ConnectFailed += WhenConnectionFails;
                Device.Enabling += WhenEnabling;
                Device.Disabled += WhenDisabled;
            }

            return Device;
        }

        /// <summary>
        /// Detaches the watcher from the analog module and both actuator modules on each side.
        /// </summary>
        private void WhenDisabled(object sender, DisabledEventArgs e)
        {
            UnregisterCommandWatcher(Device.LeftGrainGage);
            UnregisterCommandWatcher(Device.RightGrainGage);
        }

        private void UnregisterCommandWatcher(HM800Device device)
        {
            device.AnalogModule.CommandExecutor.CommandCompleted -= WhenCommandCompletes;
            device.ActuatorModule1.CommandExecutor.CommandCompleted -= WhenCommandCompletes;
            device.ActuatorModule2.CommandExecutor.CommandCompleted -= WhenCommandCompletes;
        }

        private void WhenEnabling(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _multipleModules.Clear();
            // watch firmware modules
            RegisterCommandWatcher(Device.LeftGrainGage);
            RegisterCommandWatcher(Device.RightGrainGage);
        }

        private void RegisterCommandWatcher(HM800Device device)
        {
            // Removing first keeps one subscription per executor even when enabling happens more
            // than once; removing a handler that was never added does nothing.
            UnregisterCommandWatcher(device);
            device.AnalogModule.CommandExecutor.CommandCompleted += WhenCommandCompletes;
            device.ActuatorModule1.CommandExecutor.CommandCompleted += WhenCommandCompletes;
            device.ActuatorModule2.CommandExecutor.CommandCompleted += WhenCommandCompletes;
        }

        private void WhenCommandCompletes(object sender, ELBELIA.Devices.Commands.CompletedCommandEventArgs<int> e)
        {
            // The sender may be either a module's command executor or that executor's command
            // processor, so both are compared; a sender from no HM800 module ends the handler.
            var firmwareModule = Device.DeviceModules.OfType<Modules.HM800Module>().FirstOrDefault(hmModule => hmModule.CommandExecutor.CommandProcessor.Equals(sender) || hmModule.CommandExecutor.Equals(sender));
            if (firmwareModule == null)
            {
                return;
            }
        }

        private void WhenConnectionFails(object sender, ConnectFailedEventArgs e)
        {
            // Only module communication failures are handled here; any other exception leaves the
            // event untouched.
            if (e.Exception is ModuleCommunicationFailedException ex)
            {
                var leftModules = new List<DeviceModule>();
                var rightModules = new List<DeviceModule>();

                // A failed module found on neither side is ignored, so a list holding only such
                // modules ends at the error log below.
                foreach (var module in ex.FailedModules)
                {
                    if (Device.LeftGrainGage.DeviceModules.Contains(module))
                    {
                        leftModules.Add(module);
                    }
                    else if (Device.RightGrainGage.DeviceModules.Contains(module))
                    {
                        rightModules.Add(module);
                    }
                }

                var leftMissing = leftModules.Count > 0;
                var rightMissing = rightModules.Count > 0;

                if (!leftMissing && !rightMissing)
                {
                    Device.Logger.Error("Connection failed but with no failed modules.");
                    return;
                }

                // Example: with no failed left module and no enabled right module, the first
                // prompt offers to reconfigure left as right. With no failed right module and no
                // enabled left module, the second offers right as left. Anything else, such as
                // failures on both sides, goes to the node ID configurator prompt.
                var rightEnabled = Device.RightGrainGage.DeviceModules.Any(module => module.IsEnabled);
                var leftEnabled = Device.LeftGrainGage.DeviceModules.Any(module => module.IsEnabled);

                if (!leftMissing && !rightEnabled)
                {
                    UserNotification.SendError(
                        ELBELIA.Alta.Properties.Resource.WouldYouLikeToConfigureTheConnectedGrainGageAsARightGrainGage_DoubleHM800Creator_WhenConnectionFails_,
                        ELBELIA.Alta.Properties.Resource.ConnectionFailure,
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                ConfigureLeftAsRightGrainGage(e);
                            },
                            ELBELIA.Alta.Properties.Resource.Yes
                        ),
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                // Answering No only releases the wait and leaves the event
                                // arguments unchanged.
                                _connectionResponseEvent.Set();
                            },
                            ELBELIA.Alta.Properties.Resource.No));

                }
                else if (!rightMissing && !leftEnabled)
                {
                    UserNotification.SendError(
                        ELBELIA.Alta.Properties.Resource.WouldYouLikeToConfigureTheConnectedGrainGageAsALeftGrainGage,
                        ELBELIA.Alta.Properties.Resource.ConnectionFailure,
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                ConfigureRightAsLeftGrainGage(e);
                            },
                            ELBELIA.Alta.Properties.Resource.Yes
                        ),
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                _connectionResponseEvent.Set();
                            },
                            ELBELIA.Alta.Properties.Resource.No));
                }
                else
                {

                    // When no module on the whole device is enabled, the handler returns without a
                    // prompt and without waiting.
                    if (!Device.DeviceModules.Any(module => module.IsEnabled))
                    {
                        // both sides have no modules
                        return;
                    }
                    UserNotification.SendError(
                        ELBELIA.Alta.Properties.Resource.BothLeftAndRightGrainGagesAreMissingRequiredModulesWouldYouLikeToLaunchTheModuleNodeIdConfigurationManagerAdvancedUsersOnly,
                        ELBELIA.Alta.Properties.Resource.ConnectionFailure,
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                LaunchNodeIdConfigurator(e);
                            },
                            ELBELIA.Alta.Properties.Resource.Yes
                        ),
                        UserNotificationAction.ForAction(
                            () =>
                            {
                                _connectionResponseEvent.Set();
                            },
                            ELBELIA.Alta.Properties.Resource.No));
                }

                // Blocks the thread that raised ConnectFailed until a prompt action, or the work
                // it starts, calls Set. The flags those actions put on e are therefore in place
                // when this handler returns.
                _connectionResponseEvent.WaitOne();
            }
        }

        private void LaunchNodeIdConfigurator(ConnectFailedEventArgs e)
        {
            // Passes a view model for every HM800 module of the device, from both sides, together
            // with the type from GetDeviceType.
            var msg = new NodeIdConfiguratorViewModel.NodeIdMessage(Device.DeviceModules.OfType<Modules.HM800Module>().Select(module => new ModuleViewModel(module)).ToList(), GetDeviceType(), Device.Logger);
            // register a handle on window hidden to make sure we freeze the initialization step until the user configures the Grain Gages
            msg.WhenHidden(
                r =>
                {
                    WhenNodeIdConfiguratorHides(r, e);
                });

            // The hidden callback registered above, not this call, is what releases the waiting
            // connection handler.
            msg.Send();
        }


        /// <summary>
        /// Only an Ok result leaves e unchanged; any other result marks it handled and aborted. Set
        /// runs for every result, so the waiting connection handler is always released.
        /// </summary>
        private void WhenNodeIdConfiguratorHides(Mvvm.Overlay.OverlayMessage<Mvvm.Overlay.Lightboxes.LightboxResult> msg, ConnectFailedEventArgs e)
        {
            // if the user presses ok OR cancel it should stop, but we shouldn't necessarily cancel the device activation
            // they can press ok to restart
            if (msg.Result.Result != Mvvm.Overlay.OverlayMessageResult.Ok)
            {
                e.Handled = true; // suppress error messages
                e.Abort = true; // stop device from continuting with setup
            }
            _connectionResponseEvent.Set();
        }



        /// <summary>
        /// Scans the whole device for modules before moving node IDs; true moves the left set to
        /// the right side, false moves the right set to the left. It runs on a worker thread
        /// started by the Configure...GrainGage methods.
        /// </summary>
        private void ConfigureGraingage(bool isLeft)
        {
            var configurator = new Hm800ModuleNodeIdChanger(GetDeviceType(), Device.Logger);
            configurator.ScanForModules(Device);

            if (isLeft)
            {
                configurator.ReconfigureLeftAsRight();
            }
            else
            {
                configurator.ReconfigureRightAsLeft();
            }
        }

        /// <summary>
        /// The BDS check on the left side comes first, so a BDS left side gives HighCapBds even
        /// when _isH2Device is true; otherwise the H2 flag picks H2 or HighCap.
        /// </summary>
        private ModuleConfigurationType GetDeviceType()
        {
            ModuleConfigurationType moduleType;
            if (Device.LeftGrainGage is BDSDevice)
            {
                moduleType = ModuleConfigurationType.HighCapBds;
            }
            else if (_isH2Device)
            {
                moduleType = ModuleConfigurationType.H2;
            }
            else
            {
                moduleType = ModuleConfigurationType.HighCap;
            }

            return moduleType;
        }
        /// <summary>
        /// Marks the current connection as handled and aborted before any work, so it stops whether
        /// or not the reconfiguration succeeds. The node ID change runs on the thread pool, and its
        /// errors are logged instead of leaving this async void method. The finally block always
        /// releases the waiting handler.
        /// </summary>
        private async void ConfigureRightAsLeftGrainGage(ConnectFailedEventArgs e)
        {
            e.Abort = true;
            e.Handled = true;

            try
            {
                await Task.Run(() =>
                {
                    ConfigureGraingage(false);
                });
            }
            catch (Exception ex)
            {
                Device?.Logger?.Error(ex.ToString());
            }
            finally
            {
                _connectionResponseEvent.Set();
            }
        }

        /// <summary>
        /// Same flow as ConfigureRightAsLeftGrainGage, but it moves the left node IDs to the right
        /// side.
        /// </summary>
        private async void ConfigureLeftAsRightGrainGage(ConnectFailedEventArgs e)
        {
            e.Abort = true;
            e.Handled = true;

            try
            {
                await Task.Run(() =>
                {
                    ConfigureGraingage(true);
                });
            }
            catch (Exception ex)
            {
                Device?.Logger?.Error(ex.ToString());
            }
            finally
            {
                _connectionResponseEvent.Set();
            }
        }

        /// <summary>
        /// Called only from CreatePlugin, while a new device is being built.
        /// </summary>
        protected abstract IHM800Builder GetRightBuilder();

        protected abstract IHM800Builder GetLeftBuilder();

        /// <summary>
        /// Destroys the plugin.
        /// </summary>
        public void DestroyPlugin()
        {
            // Removes the Enabling handler and disposes the device; setting Device to null lets a
            // later CreatePlugin build a new one.
            if (Device != null)
            {
                Device.Enabling -= WhenEnabling;
                Device.Dispose();
                Device = null;
            }
            // The curves are disposed separately after the device and cleared the same way.
            if (LeftMoistureCurveConfigurable != null)
            {
                LeftMoistureCurveConfigurable.Dispose();
                LeftMoistureCurveConfigurable = null;
            }
            if (RightMoistureCurveConfigurable != null)
            {
                RightMoistureCurveConfigurable.Dispose();
                RightMoistureCurveConfigurable = null;
            }
        }

        /// <summary>
        /// Registers the services.
        /// </summary>
        /// <param name="serviceRegistrar">The service registrar.</param>
        public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            // Reads Device and the setups built by CreatePlugin, so a call before it throws on the
            // null Device. Each side's diagnostics provider puts the side prefix around the device
            // display name.
            serviceRegistrar.RegisterService(new HM800CustomDiagnosticsProvider(Device.LeftGrainGage, string.Format(ELBELIA.Devices.Properties.Resource.LeftPrefixFormat, Device.LeftGrainGage.DisplayName)));
            serviceRegistrar.RegisterService(new HM800CustomDiagnosticsProvider(Device.RightGrainGage, string.Format(ELBELIA.Devices.Properties.Resource.RightPrefixFormat, Device.RightGrainGage.DisplayName)));
            serviceRegistrar.RegisterService(_settingsProvider);
            serviceRegistrar.RegisterService(_leftHarvestSetup);
            serviceRegistrar.RegisterService(_rightHarvestSetup);
            serviceRegistrar.RegisterService<IQuadViewProvider>(new DoubleQuadViews());
        }

        /// <summary>
        /// Gets the configuration data.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> ConfigurationData
        {
            get
            {
                // Built once on the first read and cached; the subgroup is H2 when the H2 flag is
                // set and HM800 otherwise.
                return _configurationData ?? (_configurationData = new Dictionary<string, object>
                                                                       {
                                                                           {"subgroup", _isH2Device ? ReservedPluginSubGroups.H2 : ReservedPluginSubGroups.HM800}
                                                                       });
            }
        }
    }
}
