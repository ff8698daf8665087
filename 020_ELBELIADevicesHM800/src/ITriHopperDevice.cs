/*
 * Declares a three-hopper grain device with two actuator modules, a DSP module and four actuators:
 * a diverter, a left hopper and two right hoppers. Besides the plotting and measuring contracts it
 * extends, it adds manual cycle control, a manual flush, a collection halt switch with a message,
 * and counters for cycles per plot, cycles started and cycles completed.
 */
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
    public interface ITriHopperDevice : IHMGrainGage, IScriptedDevice, IPlotCollector, ITarableDevice, IActuatorProvider, IGrainMeasurer
    {
        #region Properties

        ActuatorModule ActuatorModule1 { get; }
        ActuatorModule ActuatorModule2 { get; }
        DspModule DspModule { get; }
        IActuator Diverter { get; }
        IActuator LeftHopper { get; }
        IActuator RightHopper1 { get; }
        IActuator RightHopper2 { get; }

        #endregion

        #region Public Methods

        void DisableManualCycle();
        void EnableManualcycle();
        void SetCollectionHalted(bool isHalted, string message);

        #endregion

        #region From Original

        int CyclesPerPlot { get; }

        int TotalCyclesCompleted { get; }

        int TotalCyclesStarted { get; }

        #endregion

        #region From New

        void ManualFlush();

        #endregion
    }
}
