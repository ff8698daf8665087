using System;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Used for HM800 systems which do not have HM5003 dsp / weight modules
    /// </summary>
    public class SingleH2 : WeightLevelH2Device
    {
        private const string DeviceName = "Single H2";

        /// <summary>
        /// One plot collector device
        /// </summary>
        private const int ObserversCount = 1;

        /// <summary>
        /// Set when a semi-continuous cycle starts and cleared when a plot or semi-continuous
        /// script completes; it decides whether the clear delay is re-enabled after a Clear script
        /// finishes.
        /// </summary>
        private bool _flushRequested;

        /// <summary>
        /// Builds the default script runner and a CAN module builder over a fresh CAN connection,
        /// all sharing the given logger.
        /// </summary>
        public SingleH2(IDeviceLogger logger)
            : this(
                new DeviceScriptRunner("Single H2"),
                new CanH2ModuleBuilder(new CanCommunication(logger), logger),
                logger)
        {
        }

        public SingleH2(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
        }

        /// <summary>
        /// Name of this HM800 device
        /// </summary>
        public override string Name
        {
            get { return DeviceName; }
        }

        /// <summary>
        /// Forces the number of observers on this device
        /// </summary>
        public override int TotalObservers
        {
            get { return ObserversCount; }
        }

        /// <summary>
        /// Only one-plus-one and semi-continuous collection are accepted; any other mode returns
        /// false.
        /// </summary>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            return collectionMode == CollectionMode.OnePlusOne || collectionMode == CollectionMode.SemiCont;
        }

        /// <summary>
        /// Performs the setup for usage of a Single H2 device
        /// </summary>
        public override void SetupH2Device()
        {
            base.SetupH2Device();

            // Must follow the base setup, which is expected to have created the analog module this
            // assignment relies on.
            AnalogModule.GrainGageSystem = GrainGageSystem.SingleH2;
        }

        /// <summary>
        /// Starts a cycle on the plot collector device
        /// </summary>
        /// <param name="collectionMode">Collection mode the device will use during the lifetime of the cycle</param>
        protected override void Cycle(CollectionMode collectionMode)
        {
            // A semi-continuous cycle requested while a Clear script is still queued or running
            // does not start a new cycle; only the flag is set, so the clear delay is re-enabled
            // once that script completes.
            if (collectionMode == CollectionMode.SemiCont && ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Clear))
            {
                //If semicont queued flush while auto flush cycle is still in progress, stop automatic flush program. Start semicont cycle program. 
                //Enable flush delay when semicont is completed.
                _flushRequested = true;
                Logger.Warn("Flush requested but cycle in progress. Clear delay will not be enabled until cycle completes");
            }
            else
            {
                base.Cycle(collectionMode);
            }

            // Runs on both branches, so any semi-continuous request leaves a flush pending whether
            // or not the base cycle was started.
            if (collectionMode == CollectionMode.SemiCont)
            {
                _flushRequested = true;
                Logger.Debug("Cycle called flush requested set true.");
            }
        }

        /// <summary>
        /// Calls sequence to start cycle on plot collector device
        /// </summary>
        /// <param name="collectionMode">Collection mode the device will use during the lifetime of the cycle</param>
        protected override void OnCountdownTimerExpired(CollectionMode collectionMode)
        {
            // Same rule as in Cycle: while a Clear script is pending, the countdown only marks a
            // flush as requested.
            if (collectionMode == CollectionMode.SemiCont && ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Clear))
            {
                //If semicont queued flush while auto flush cycle is still in progress, stop automatic flush program. Start semicont cycle program. 
                //Enable flush delay when semicont is completed.
                _flushRequested = true;
                Logger.Warn("Countdown expired but cycle in progress. Clear delay will not be enabled until cycle completes");
            }
            else
            {
                base.OnCountdownTimerExpired(collectionMode);
            }

            if (collectionMode == CollectionMode.SemiCont)
            {
                _flushRequested = true;
                Logger.Debug("On Countdown Timer Expired flush requested set true.");
            }
        }

        protected override void OnPlotCompleted(int observer, int currentCycle)
        {
            base.OnPlotCompleted(observer, currentCycle);
            // Cleared after the base handler, so a completed plot cancels any flush still pending
            // from an earlier request.
            _flushRequested = false;
            Logger.Debug("On Plot completed flush requested set false.");
        }

        protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            base.WhenCycleScriptCompletes(sender, e);

            if (e.ScriptType == CycleScriptType.Clear)
            {
                // Real-time data is switched back on after each Clear script when it was
                // requested.
                if (IsRealTimeDataRequested)
                {
                    EnableRealTimeData();
                }

                if (_flushRequested)
                {
                    if (!AnalogModule.IsClearDelayEnabled)
                    {
                        //make sure another cycle isn't already running, if flush requested before the program completes.
                        if (!ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.SemiCont))
                        {
                            Logger.Debug("Cycle Script Completed Enabling clear delay.");
                            AnalogModule.EnableClearDelay(false);
                        }
                        else
                        {
                            Logger.Warn("Flush script was already queued when cycle script completed");
                        }
                    }
                    else
                    {
                        Logger.Info("Clear delay was already enabled when cycle completed");
                    }
                }
            }
            //when semicont is complete, reset as flush will not be required right away.
            else if (e.ScriptType == CycleScriptType.SemiCont)
            {
                // A finished semi-continuous cycle needs no immediate flush, so the pending
                // request is dropped.
                _flushRequested = false;
                Logger.Debug("Cycle Script Completed setting flush requested to false.");
            }
        }
    }
}
