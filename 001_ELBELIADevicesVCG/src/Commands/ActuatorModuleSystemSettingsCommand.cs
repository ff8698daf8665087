/*
 * Reads an actuator module's system settings over SDO at object index 0x5100, addressed to the
 * given node. Each reply's subindex maps to one registered device setting, and the
 * halt-on-limit-switch-timeout flag is the only one mapped.
 */
namespace ELBELIA.Devices.VCG.Commands
{
  using System;
  using DeviceProperties;
  using ELBELIA.Devices.DeviceProperties;
  using ELBELIA.Devices.Properties;
  using Sdo;

  public class ActuatorModuleSystemSettingsCommand : SDOCommand<IVCGModule, ActuatorModuleSystemSettings>
  {
    public ActuatorModuleSystemSettingsCommand(IVCGModule module, byte address) : base(0x5100, GetKernelCommandKey(address, 0x5100), module)
    {
      ReceiverNodeId = address;

      HaltOnLimitSwitchTimeout = RegisterSetting(ActuatorModuleSystemSettings.HaltOnLimitSwitchTimeout, nameof(HaltOnLimitSwitchTimeout), Resource.HaltOnLimitSwitchTimeout,
        Resource.HaltOnLimitSwitchTimeout_Description, VCG.DeviceProperties.VCGPropertyGroups.SystemSettings, null, true, null, new YesNoBooleanFormatter());
    }

    public DeviceSetting<bool> HaltOnLimitSwitchTimeout { get; }


    protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
    {
      // The payload is read as a 32-bit integer whatever the subindex. Any value of 1 or more
      // means true, so 0 gives false and 2 gives true.
      var value = JS.Common.EndianAwareBitConverter.ToInt32(args.Data.Data);
      switch ((ActuatorModuleSystemSettings)args.Data.SubIndex)
      {
        case ActuatorModuleSystemSettings.HaltOnLimitSwitchTimeout:
          HaltOnLimitSwitchTimeout.TrySetValue(value >= 1, true);
          break;
        default:
          // An unmapped subindex throws here, so the reply is neither marked handled nor is the
          // command completed.
          throw new ArgumentOutOfRangeException();
      }

      args.Handled = true;
      CompleteCommand(false);
    }
  }
}
