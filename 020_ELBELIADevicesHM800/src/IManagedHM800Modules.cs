/*
 * Firmware-installable and updatable module set that exposes its device; T is covariant.
 */
using ELBELIA.Devices.Firmware;

namespace ELBELIA.Devices.HM800
{
   public interface IManagedHM800Modules<out T> : IFirmwareInstallable, IHM800FirmwareUpdater where T : IPlotCollector
   {
      #region Properties

      T Device { get; }

      #endregion
   }
}
