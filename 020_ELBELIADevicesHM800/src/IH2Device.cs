/*
 * Declares the H2 device contract, which combines the HM800 device with the plotting, taring,
 * actuator, measuring, firmware, calibration and sub-sample contracts it extends. It adds a DSP
 * module and separate firmware requirements and update methods for the DSP and M2 firmware. Each
 * update method accepts either a file path or a firmware object.
 */
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
   public interface IH2Device : IHM800Device, IPlotCollector, ITarableDevice, IActuatorProvider, IGrainMeasurer, IFirmwareInstallable, ICalibrationCycle, IHM800FirmwareUpdater, ISubSampleDevice
   {
      #region Properties

      FirmwareVersionRequirement DspFirmwareVersionRequirement { get; }

      FirmwareVersionRequirement M2FirmwareVersionRequirement { get; }

      IDspModule DspModule { get; }

      #endregion

      #region Public Methods

      void UpdateDspFirmware(string firmwarePath);

      void UpdateDspFirmware(DspFirmware firmware);

      void UpdateM2Firmware(string firmwarePath);

      void UpdateM2Firmware(M2Firmware firmware);

      #endregion
   }
}
