/*
 * Narrows an H2 device's DspModule to the concrete DspModule type by hiding it with new.
 */
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800
{
   public interface IH2LegacyDevice : IH2Device
   {
      new DspModule DspModule { get; }
   }
}
