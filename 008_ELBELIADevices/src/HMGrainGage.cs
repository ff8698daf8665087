using System;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Base of the HM grain gages: a plot collector whose scripts run on a
    /// <see cref="DeviceScriptRunner"/>, with the tare, printer and remote events its module
    /// manager raises.
    /// </summary>
    public abstract class HMGrainGage : PlotCollector
    {
        protected HMGrainGage(DeviceScriptRunner scriptRunner, IDeviceLogger logger)
            : base(scriptRunner, logger)
        {
        }

        public new DeviceScriptRunner ScriptRunner => (DeviceScriptRunner)base.ScriptRunner;

        public event EventHandler<TareWarningEventArgs> TareWarning;

        public event EventHandler<PrintErrorEventArgs> PrintError;

        public event EventHandler RemoteEnterPressed;

        /// <summary>The data source the gage's weight readings arrive on; null until a gage provides one.</summary>
        public virtual DeviceProperties.IDataSourceProperty WeightDataSource => null;

        /// <summary>Whether every reading of the current cycle has arrived.</summary>
        public virtual bool HasRetrievedAllCycleData() => !IsCycling;

        protected internal virtual void RaiseTareWarning(TareWarningEventArgs e)
        {
            TareWarning?.Invoke(this, e);
        }

        protected internal virtual void RaisePrintError(PrintErrorEventArgs e)
        {
            PrintError?.Invoke(this, e);
        }

        protected internal virtual void RaiseRemoteEnterPressed()
        {
            RemoteEnterPressed?.Invoke(this, EventArgs.Empty);
        }
    }
}
