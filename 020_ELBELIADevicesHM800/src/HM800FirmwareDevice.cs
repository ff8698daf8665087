/*
 * Abstract base for HM800 devices that install firmware onto their modules. The constructor
 * derives the script, module, resource and firmware folders from the assembly location and creates
 * an HM800FirmwareInstaller that searches the firmware folder. The UpdateFirmware overloads check
 * their input and store a MultiModuleFirmwareUpdater in _multiUpdater, whose presence is what
 * IsFirmwareUpdating reports. They start it in a task through ConnectAndStartFirmwareInstall,
 * which raises a cancellable starting event and connects if the CAN port is closed. Updater
 * progress is relayed as FirmwareUpdating. On Completed or Failed the updater is stopped and
 * disposed, and versions are revalidated and the device disconnected unless
 * SkipFirmwarePostInstall is set, before the final event fires. Subclasses supply the connection,
 * dispatcher, module lists, Connect and Disconnect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    public abstract partial class HM800FirmwareDevice : HMGrainGage, IHM800FirmwareUpdater, ICanCommunicationDevice
    {
        /// <summary>
        /// Always kept within 500–10000 by SetModulePingTimeout.
        /// </summary>
        private int _modulePingTimeout;
        /// <summary>
        /// Non-null only between UpdateFirmware and CleanupFirmwareUpdater; IsFirmwareUpdating
        /// reads it.
        /// </summary>
        private MultiModuleFirmwareUpdater _multiUpdater;

        private const int DefaultModulePingTimeout = 2000;
        private const int DefaultModuleResetTimeout = 3000;
        private const string ScriptModuleRelativePath = "HM800";
        private const string ScriptRootRelativePath = "Python";

        protected HM800FirmwareDevice(DeviceScriptRunner scriptRunner, IDeviceLogger deviceLogger, Firmware.FirmwareVersionRequirement hm800FirmwareRequirement)
            : base(scriptRunner, deviceLogger)
        {
            var executingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (!string.IsNullOrEmpty(executingDirectory))
            {
                var rootDirectory = executingDirectory.Replace(@"file:\", string.Empty);
                ScriptRoot = Path.Combine(rootDirectory, ScriptRootRelativePath);
                PythonModuleRoot = Path.Combine(ScriptRoot, ScriptModuleRelativePath);
                ResourcesRoot = Path.GetFullPath(Path.Combine(rootDirectory, @"..\Resources"));
                FirmwareRoot = Path.GetFullPath(Path.Combine(rootDirectory, @"..\Firmware\v3"));
            }

            // Goes through the clamping setter; 2000 lies inside 500–10000 and is kept as is.
            ModulePingTimeout = DefaultModulePingTimeout;
            ModuleResetTimeout = DefaultModuleResetTimeout;

            HM800FirmwareInstaller = new HM800FirmwareInstaller(this, hm800FirmwareRequirement);
            // The default firmware folder is registered first; AddFirmwareSearchPath adds more
            // folders later.
            HM800FirmwareInstaller.AddSearchPath(FirmwareRoot);
        }

        #region IDevice

        public abstract bool IsCanPortOpen { get; }

        public abstract ModuleReplyDispatcher Dispatcher { get; }

        public abstract ICanCommunication CommunicationProvider { get; }

        public abstract IList<HM800FirmwareModule> GetFirmwareUpdateableModules();

        protected abstract IList<IDeviceModule> GetModulesToIgnore();

        protected abstract void Connect();

        #endregion

        #region Public

        public string PythonModuleRoot { get; private set; }

        public string ResourcesRoot { get; private set; }

        public string ScriptRoot { get; private set; }

        protected string FirmwareRoot { get; private set; }

        /// <summary>
        /// Builds a new list on every read holding only the HM800 installer;
        /// ValidateFirmwareVersions checks every installer this returns, so an override can add
        /// more.
        /// </summary>
        public virtual IList<IFirmwareInstaller> FirmwareInstallers => new List<IFirmwareInstaller> { HM800FirmwareInstaller };

        /// <summary>
        /// Tracks only multi-module updates; DSP and M2 updates never set _multiUpdater, so this
        /// stays false during them.
        /// </summary>
        public virtual bool IsFirmwareUpdating => _multiUpdater != null;

        public HM800FirmwareInstaller HM800FirmwareInstaller { get; private set; }

        public int ModulePingTimeout
        {
            get { return _modulePingTimeout; }
            set { SetModulePingTimeout(value); }
        }

        public int ModuleResetTimeout { get; set; }

        /// <summary>
        /// When true, terminal handling skips version validation and Disconnect and only raises the
        /// final event.
        /// </summary>
        protected internal bool SkipFirmwarePostInstall { get; set; }

        #endregion

        #region Events

        public event EventHandler FirmwareUpdateCompleted;

        public event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        public event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        #endregion

        #region IHM800FirmareUpdater

        public void UpdateFirmware(HM800Firmware firmware, params HM800FirmwareModule[] modules)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException(nameof(firmware));
            }

            if (modules == null || modules.Length == 0)
            {
                throw new ArgumentException(Resource.HM800Device_UpdateFirmware_The_module_list_cannot_be_empty_, nameof(modules));
            }

            // Subscription happens before the task starts, so the first status change from
            // StartUpdate is relayed.
            _multiUpdater = new MultiModuleFirmwareUpdater(firmware, Logger, modules);
            _multiUpdater.FirmwareUpdating += WhenMultiFirmwareUpdateStatusChanges;

            Task.Factory.StartNew(() => ConnectAndStartFirmwareInstall(_multiUpdater), CultureInfo.CurrentUICulture);
        }

        public void UpdateFirmware(HM800Firmware firmware, params HM800Module[] modules)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException(nameof(firmware));
            }

            if (modules == null || modules.Length == 0)
            {
                throw new ArgumentException(Resource.HM800Device_UpdateFirmware_The_module_list_cannot_be_empty_, nameof(modules));
            }

            // ToArray forces the cast here, so a module that isn't an HM800FirmwareModule throws
            // InvalidCastException before any updater is built.
            _multiUpdater = new MultiModuleFirmwareUpdater(firmware, Logger, modules.Cast<HM800FirmwareModule>().ToArray());
            _multiUpdater.FirmwareUpdating += WhenMultiFirmwareUpdateStatusChanges;

            Task.Factory.StartNew(() => ConnectAndStartFirmwareInstall(_multiUpdater), CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// An empty path is also rejected with ArgumentNullException, and a missing file is
        /// reported before loading is attempted.
        /// </summary>
        public virtual void UpdateFirmware(string firmwarePath, params HM800Module[] modules)
        {
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException(nameof(firmwarePath));
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Resource.HM800Device_UpdateFirmware_The_specified_file_does_not_exist_);
            }

            var fw = HM800Firmware.FromFile(firmwarePath);
            Logger.DebugFormatted("Starting firmware update with version {0} from file {1}.", fw.Version, firmwarePath);

            UpdateFirmware(fw, modules);
        }

        public virtual void UpdateFirmware(string firmwarePath, params HM800FirmwareModule[] modules)
        {
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException(nameof(firmwarePath));
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Resource.HM800Device_UpdateFirmware_The_specified_file_does_not_exist_);
            }

            var firmware = HM800Firmware.FromFile(firmwarePath);
            Logger.DebugFormatted("Starting firmware update with version {0} from file {1}.", firmware.Version, firmwarePath);

            UpdateFirmware(firmware, modules);
        }

        /// <summary>
        /// Subscribers see the event first; a Completed or Failed overall status then also raises
        /// FirmwareUpdateCompleted, so completion always follows the final status event.
        /// </summary>
        protected void RaiseFirmwareUpdating(FirmwareUpdatingEventArgs args)
        {
            FirmwareUpdating?.Invoke(this, args);

            if (args.OverallStatus == FirmwareUpdateStatus.Completed ||
                args.OverallStatus == FirmwareUpdateStatus.Failed)
            {
                RaiseFirmwareUpdateCompleted();
            }
        }

        public void AddFirmwareSearchPath(string path)
        {
            HM800FirmwareInstaller.AddSearchPath(path);
        }

        /// <summary>
        /// Clamps rather than rejects. For example, 100 becomes 500, 20000 becomes 10000 and 3000
        /// is kept.
        /// </summary>
        private void SetModulePingTimeout(int value)
        {
            if (value < 500)
            {
                _modulePingTimeout = 500;
                return;
            }

            if (value > 10000)
            {
                _modulePingTimeout = 10000;
                return;
            }

            _modulePingTimeout = value;
        }

        /// <summary>
        /// Returns whether an updater was torn down. The handler is detached before StopUpdate, so
        /// anything raised while stopping isn't relayed. Nulling the field clears
        /// IsFirmwareUpdating.
        /// </summary>
        protected bool CleanupFirmwareUpdater()
        {
            if (_multiUpdater != null)
            {
                _multiUpdater.FirmwareUpdating -= WhenMultiFirmwareUpdateStatusChanges;
                _multiUpdater.StopUpdate();
                _multiUpdater.Dispose();
                _multiUpdater = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Terminal statuses are handled in a new task. The updater is stopped and disposed,
        /// versions are validated and the device disconnected, and only then is the event
        /// forwarded. Other statuses pass straight through.
        /// </summary>
        private void WhenMultiFirmwareUpdateStatusChanges(object sender, FirmwareUpdatingEventArgs e)
        {
            if (e.OverallStatus == FirmwareUpdateStatus.Completed ||
                e.OverallStatus == FirmwareUpdateStatus.Failed)
            {
                Task.Factory.StartNew(() =>
                {
                    CleanupFirmwareUpdater();

                    if (!SkipFirmwarePostInstall)
                    {
                        ValidateAfterFirmwareCompletes(e.OverallStatus == FirmwareUpdateStatus.Completed);

                        // *** IMPORTANT: must disconnect before the device is disabled, due to the special behaviors
                        // that occur with PCAN divers.
                        Disconnect();
                    }

                    RaiseFirmwareUpdating(e);
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default, CultureInfo.CurrentUICulture);
            }
            else
            {
                RaiseFirmwareUpdating(e);
            }
        }

        /// <summary>
        /// Any installer's requirement failure throws out of the loop and skips the remaining
        /// installers; ValidateAfterFirmwareCompletes catches it.
        /// </summary>
        protected virtual void ValidateFirmwareVersions()
        {
            foreach (var installer in FirmwareInstallers)
            {
                installer.ValidateFirmwareVersionRequirement(GetModulesToIgnore(), ModulePingTimeout);
            }
        }

        /// <summary>
        /// The flag only controls whether a validation failure is also reported as a firmware
        /// error. Either way, the failure disconnects and raises DeviceDisabled with the
        /// exception's message.
        /// </summary>
        protected void ValidateAfterFirmwareCompletes(bool raiseFirmwareUpdateError)
        {
            try
            {
                ValidateFirmwareVersions();
            }
            catch (Exception ex)
            {
                if (raiseFirmwareUpdateError)
                {
                    RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(ex, null));
                }

                Disconnect();

                RaiseDeviceDisabled(new DisabledEventArgs(this, ex.Message, true, false));
            }
        }
        #endregion

        #region Firmware update helper methods

        protected abstract void Disconnect();

        /// <summary>
        /// Cancellation and any start failure end in the catch, which tears down the updater and
        /// reports the exception as a FirmwareUpdating event instead of throwing.
        /// </summary>
        protected void ConnectAndStartFirmwareInstall(IFirmwareUpdater updater)
        {
            try
            {
                // Allow cancellation.
                var args = new CancelEventArgs(false);
                RaiseFirmwareUpdateStarting(args);

                if (args.Cancel)
                {
                    throw new OperationCanceledException(HM800.Properties.Resources.HM800FirmwareDevice_ConnectAndStartFirmwareInstall_The_firmware_installation_was_cancelled_);
                }

                // Connects only when the port is closed; an already open port is reused as is.
                if (!IsCanPortOpen)
                {
                    Logger.Debug("Enabling connection for firmware update. Skipping module validation.");
                    Connect();
                }

                Logger.Debug("Starting the module firmware updater.");
                updater.StartUpdate();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);

                CleanupFirmwareUpdater();
                // False here keeps validation from raising its own error event ahead of the one
                // below.
                ValidateAfterFirmwareCompletes(false);

                // Forward the exception in order to allow the firmware provider to handle the error.
                RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e, null));
            }
        }

        protected virtual void RaiseFirmwareUpdateCompleted()
        {
            FirmwareUpdateCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handlers may set Cancel; ConnectAndStartFirmwareInstall then aborts before connecting.
        /// </summary>
        protected virtual void RaiseFirmwareUpdateStarting(CancelEventArgs args)
        {
            FirmwareUpdateStarting?.Invoke(this, args);
        }

        /// <summary>
        /// Always throws DeviceEnableException. A failure inside Disconnect is only logged, so it
        /// never replaces the enable error passed in.
        /// </summary>
        protected void HandleEnableError(string errorMessage, Exception innerException)
        {
            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }

            throw new DeviceEnableException(errorMessage, innerException);
        }

        #endregion
    }
}
