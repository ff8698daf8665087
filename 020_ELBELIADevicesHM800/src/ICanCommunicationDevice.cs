/*
 * Describes a device that exposes its CAN communication provider alongside a module reply
 * dispatcher.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800 {
   public interface ICanCommunicationDevice : IDevice {
      ICanCommunication CommunicationProvider { get; }
      ModuleReplyDispatcher Dispatcher { get; }
     
   }
}
