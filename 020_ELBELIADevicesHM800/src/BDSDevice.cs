using System.Linq;
using System.Threading;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// HM800 device with BDS modules attached.
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.HM800.HM800Device" />
    public abstract class BDSDevice : HM800Device
    {
        /// <summary>
        /// The test weight data source for the BDS settings.
        /// </summary>
        private IDataSourceProperty _bdsTestWeight;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSDevice"/> class.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="moduleBuilder">The module builder.</param>
        /// <param name="logger">The logger.</param>
        protected BDSDevice(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger) : base(scriptRunner, moduleBuilder, logger)
        {
            // This order matters. Event handlers are attached before the module is added, so
            // failures and resets raised once it is active are not missed. OverrideProperties runs
            // only after the analog module from the base constructor exists.
            var bdsModule = moduleBuilder.BuildBDSModule();
            AttachBDSModule(bdsModule);
            BDSModule = bdsModule;
            // Add the bds module 
            AddModule(BDSModule);
            OverrideProperties();
            // These names become globals in device scripts. Renaming one breaks every script that
            // uses it.
            ScriptRunner.AddVariable(
                new ScriptVariable("bds_module", BDSModule));
            ScriptRunner.AddVariable(
                new ScriptVariable("bds_wiper", BDSModule.WiperActuator));
            ScriptRunner.AddVariable(
                new ScriptVariable("bds_cup", BDSModule.CupActuator));

            // The import must come before the BDSControl line that uses it. "bds" is a second name
            // for the same control object.
            ScriptRunner.Header.Add("from hm800bds import *");
            ScriptRunner.Header.Add("bds_control = BDSControl(device, logger)");
            ScriptRunner.Header.Add("bds = bds_control");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the test weight data source.
        /// </summary>
        /// <value>The test weight data source.</value>
        public override IDataSourceProperty TestWeightDataSource
        {
            // The property is looked up once and cached. It replaces the GHM and EM test weight
            // sources that OverrideProperties unregisters.
            get { return _bdsTestWeight ?? (_bdsTestWeight = BDSModule.GetProperty("BDSTestWeight")); }
        }

        /// <summary>
        /// Gets the test weight type.
        /// </summary>
        public override TestWeightType TestWeightType => TestWeightType.Volumetric;

        /// <summary>
        /// Gets the BDS module.
        /// </summary>
        /// <value>The BDS module.</value>
        public BDSModule BDSModule { get; private set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Sets the up for collect.
        /// </summary>
        public override void SetupForCollect()
        {
            // The base checks run first. The BDS slope-and-motion and load-cell checks apply only
            // when test weight is enabled, so collecting without test weight is not blocked by
            // these settings.
            base.SetupForCollect();
            if (TestWeightEnabled)
            {
                if (BDSModule.SlopeAndMotion1GVoltage <= 0)
                    throw new CollectionSetupException(Resource.HarvestSetup_InvalidBDSSlopeAndMotionSettingsError);

                if (BDSModule.LoadCellCoefficient <= 0)
                    throw new CollectionSetupException(Resource.HarvestSetup_InvalidBDSLoadCellCoefficientsSettingsError);
            }
        }

        /// <summary>
        /// Enters glean mode.
        /// </summary>
        public override void EnterGlean()
        {
            Logger.Info("HM800 Device: Entering glean mode");

            // if there is a script, run it. Otherwise use default
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.GleanStart))
            {
                // A script failure is rethrown as ScriptException with the original as the inner
                // exception. Glean mode is then not marked active and GleanStart is not raised.
                var scriptException = RunDeviceScript(DeviceScriptType.GleanStart);
                if (scriptException != null)
                    throw new ScriptException(scriptException.Message, scriptException);
            }
            else
            {
                // ToList issues every Open command before any wait handle is collected, so all
                // actuators start together rather than one after another. The wiper actuator is
                // excluded and does not open in glean mode.
                var deviceCommandResult = Actuators
                    .Where(act => !(act is BDSWiperActuator))
                    .Select(actuator => actuator.Open(null)).ToList()
                    .Select(cmd => cmd.CommandWaitHandle).ToArray();
                // The wait is capped at 5000 ms and its result is not checked. Glean mode becomes
                // active even if some actuators have not confirmed opening by then.
                WaitHandle.WaitAll(deviceCommandResult, 5000);
            }

            IsGleanModeActive = true;
            RaiseGleanStart();
        }
        #endregion Overrides

        #region HandlerMethods

        /// <summary>
        /// Handles the diagnostic disable timeout and resets the BDS module commands.
        /// </summary>
        protected override void HandleDiagnosticDisableTimeout()
        {
            base.HandleDiagnosticDisableTimeout();
            // After the base timeout handling, the BDS module's own commands are reset too.
            BDSModule.ResetCommands();
        }

        /// <summary>
        /// Notifies the change in tare warning value.
        /// </summary>
        /// <param name="e">The <see cref="DevicePropertyValueReceivedEventArgs"/> instance containing the event data.</param>
        protected override void WhenHaltOnTareWarningValueChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            base.WhenHaltOnTareWarningValueChanges(sender, e);
            // The property value must be a bool, otherwise this cast throws after the base handler
            // has already run.
            var failCommandOnWarning = (bool)e.Value;
            BDSModule.FailTareCommandOnWarning = failCommandOnWarning;
        }

        #endregion Handler Methods

        #region Helper Methods

        /// <summary>
        /// Attaches the bds module to this device.
        /// </summary>
        /// <param name="bdsModule"></param>
        private void AttachBDSModule(BDSModule bdsModule)
        {
            //Attach events to the module.
            bdsModule.CommandFailed += WhenModuleCommandFails;
            bdsModule.TareWarning += WhenTareWarningOccurs;
            bdsModule.ResetUnexpectedly += WhenModuleUnexpectedlyResets;

        }

        /// <summary>
        /// This removes the analog module's GHM and EM test weight properties from both test weight
        /// diagnostic groupings and from the data sources, so only the BDS test weight appears.
        /// </summary>
        private void OverrideProperties()
        {
            // Override the GHM properties from the analog module
            var ghmTestWeight = AnalogModule.GetProperty("GHMTestWeight");
            AnalogModule.UnregisterDiagnostic(ghmTestWeight, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(ghmTestWeight, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(ghmTestWeight);

            // Override the EM properties from the analog module
            var emTestWeight = AnalogModule.GetProperty("EMTestWeight");
            AnalogModule.UnregisterDiagnostic(emTestWeight, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(emTestWeight, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(emTestWeight);
        }
        #endregion HelperMethods

    }
}
