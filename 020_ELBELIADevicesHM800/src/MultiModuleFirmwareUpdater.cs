/*
 * Runs one firmware update across several HM800 modules, updating the module at console address 32
 * first and starting the rest only after it reports success. The constructor takes the console out
 * of the module list. StartUpdate subscribes to each module's status event and seeds a status
 * table, and every status change updates that table and raises FirmwareUpdating with a copy of it.
 * When the console fails, or every entry is Failed or Successful, all modules are stopped and
 * unsubscribed. Status changes are tracked only after StartUpdate, because that is where the
 * subscriptions are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Updates the firmware on multiple HM800 Modules at the same time.
    /// Also handles updating the HM800 Console (only updates it once no matter how many modules are updating).
    /// Console must be fully updated first before updating any other firmware.
    /// </summary>
    public class MultiModuleFirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        /// <summary>
        /// Address of the console module.
        /// </summary>
        private const int ConsoleModuleAddress = 32;

        /// <summary>
        /// Used to support the status updates for Console Firmware.
        /// </summary>
        private readonly HM800FirmwareModule _console;

        /// <summary>
        /// Firmware image passed to every module's StartFirmwareUpdate, the console included.
        /// </summary>
        private readonly HM800Firmware _firmware;

        private readonly IDeviceLogger _logger;

        /// <summary>
        /// Latest status for each module, console included. Keys are added in StartUpdate and
        /// values are replaced as events arrive. Each raised event gets a copy, so handlers see a
        /// snapshot rather than the live table.
        /// </summary>
        private readonly Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> _moduleArgs;

        private readonly List<HM800FirmwareModule> _modules;

        /// <summary>
        /// True from the start of the console update until the console reports Failed or
        /// Successful; the other modules wait on this before they start.
        /// </summary>
        private bool _waitingOnConsole;

        /// <summary>
        /// Creates a <see cref="MultiModuleFirmwareUpdater"/> which can update all the specified modules at the same time.
        /// </summary>
        /// <param name="firmware">Firmware to use to update the modules.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="modules">List of all module firmware updaters.</param>
        public MultiModuleFirmwareUpdater(HM800Firmware firmware, IDeviceLogger logger, params HM800FirmwareModule[] modules)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (modules == null)
            {
                throw new ArgumentNullException("modules");
            }

            if (modules.Length == 0)
            {
                throw new ArgumentException(Resource.MultiModuleFirmwareUpdater_MultiModuleFirmwareUpdater_There_are_no_modules_to_update_, "modules");
            }

            this._firmware = firmware;
            this._logger = logger;
            this._modules = new List<HM800FirmwareModule>(modules);
            this._moduleArgs = new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();
            // Only the first module at address 32 becomes the console. It is removed from _modules
            // so that it is started on its own and not a second time with the rest.
            this._console = (from m in this._modules where m.Address == ConsoleModuleAddress select m).FirstOrDefault();
            if (this._console != null)
            {
                this._modules.Remove(this._console);
            }
        }

        /// <summary>
        /// Event raised when the status of the update on at least 1 module (or the console) changes.
        /// </summary>
        public event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        public void StartUpdate()
        {
            // Resets the table so that a repeated call starts every module from NotStarted.
            this._moduleArgs.Clear();

            if (this._console != null)
            {
                this._console.FirmwareUpdateStatusChanged += this.WhenModuleFirmwareStatusChanges;
                this._moduleArgs.Add(this._console, new FirmwareUpdateStatusChangedEventArgs(0.0, FirmwareUpdateStatus.NotStarted));
            }

            foreach (var m in this._modules)
            {
                // Skips a module already in the table, such as the same instance passed twice to
                // the constructor, so it is not subscribed or started twice.
                if (this._moduleArgs.ContainsKey(m))
                {
                    continue;
                }

                m.FirmwareUpdateStatusChanged += this.WhenModuleFirmwareStatusChanges;
                this._moduleArgs.Add(m, new FirmwareUpdateStatusChangedEventArgs(0.0, FirmwareUpdateStatus.NotStarted));
            }

            // Reports NotStarted for every module before any update begins.
            this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.NotStarted, new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>(this._moduleArgs)));
            if (this._console != null)
            {
                this._waitingOnConsole = true;
                this._logger.Debug("Updating the console module first.");
                // Returns here; the other modules are started from WhenModuleFirmwareStatusChanges
                // once the console reports Successful.
                this._console.StartFirmwareUpdate(this._firmware);
                return;
            }

            foreach (var m in this._modules)
            {
                m.StartFirmwareUpdate(this._firmware);
            }
        }

        protected virtual void RaiseFirmwareUpdating(FirmwareUpdatingEventArgs args)
        {
            var handler = this.FirmwareUpdating;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Stops and unsubscribes every module, then marks every table entry with the exception and
        /// raises one event that carries it.
        /// </summary>
        protected virtual void RaiseError(Exception exception)
        {
            this.CleanupModules();
            // The keys are copied with ToList because the loop assigns into the same dictionary it
            // walks.
            foreach (var module in this._moduleArgs.Keys.ToList())
            {
                this._moduleArgs[module] = new FirmwareUpdateStatusChangedEventArgs(exception);
            }

            this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(exception, new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>(this._moduleArgs)));
        }

        private void CleanupModules()
        {
            if (this._console != null)
            {
                this._console.StopFirmwareUpdate();
                this._console.FirmwareUpdateStatusChanged -= this.WhenModuleFirmwareStatusChanges;
            }

            foreach (var m in this._modules)
            {
                m.StopFirmwareUpdate();
                m.FirmwareUpdateStatusChanged -= this.WhenModuleFirmwareStatusChanges;
            }
        }

        private void WhenModuleFirmwareStatusChanges(object sender, FirmwareUpdateStatusChangedEventArgs e)
        {
            // Events whose sender is not an HM800FirmwareModule are ignored.
            var module = sender as HM800FirmwareModule;
            if (module == null)
            {
                return;
            }

            // An event from a module that is not in the table does not add an entry, but it still
            // raises an InProgress event.
            if (this._moduleArgs.ContainsKey(module))
            {
                this._moduleArgs[module] = e;
            }

            this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.InProgress, new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>(this._moduleArgs)));

            // Only the console's final states matter here; its intermediate progress just falls
            // through to the completion check.
            if (this._waitingOnConsole && module.Address == ConsoleModuleAddress)
            {
                if (e.Status == FirmwareUpdateStatus.Failed)
                {
                    this._waitingOnConsole = false;
                    this.RaiseError(new FirmwareUpdateException("The console failed to update.", e.Error));
                    return;
                }

                if (e.Status == FirmwareUpdateStatus.Successful)
                {
                    // Start the rest of the modules
                    this._waitingOnConsole = false;
                    // Blocks the thread that raised the console event for two seconds before the
                    // other modules start.
                    System.Threading.Thread.Sleep(2000);

                    foreach (var m in this._modules)
                    {
                        m.StartFirmwareUpdate(this._firmware);
                    }
                }
            }

            // Example: the console is Successful, one module is Failed and one is InProgress, so
            // All is false and nothing is cleaned up. Once the last module reaches either final
            // state, cleanup runs and a final Successful event is raised, even though some entries
            // are Failed.
            if (this._moduleArgs.All(args => args.Value.Status == FirmwareUpdateStatus.Failed || args.Value.Status == FirmwareUpdateStatus.Successful))
            {
                this.CleanupModules();
                this.RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Successful, new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>(this._moduleArgs)));
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing here; subscriptions are removed only by StopUpdate or the cleanup
        /// paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Stops and unsubscribes every module without raising an event or changing the status
        /// table.
        /// </summary>
        public void StopUpdate()
        {
            this.CleanupModules();
        }
    }
}
