using static ELBELIA.Devices.VCG.VCG;
namespace ELBELIA.Devices.VCG.Commands
{
  using System;
  using JS.Common;
  using ServiceFramework;
  using Threading;

  /// <summary>
  /// Command to communicate HM800 host nodeId
  /// </summary>
  public class HostHeartbeatCommand : VCGCommand
  {
    private readonly IVCGFirmwareDevice _firmwareDevice;

    /// <summary>
    /// Creates a new instance of <see cref="HostHeartbeatCommand"/>
    /// </summary>
    public HostHeartbeatCommand(IVCGFirmwareDevice firmwareDevice) : base(0, firmwareDevice)
    {
      _firmwareDevice = firmwareDevice ?? throw new ArgumentNullException(nameof(firmwareDevice));
      // Node 0 is the receiver here, unlike module commands that target a module address.
      ReceiverNodeId = 0;
      CyclicalSendInterval = 500;
    }

    /// <inheritdoc />
    public override bool IsHandler => false;

    /// <inheritdoc />
    public override CanData SendData
    {
      get
      {
        // HM800 NodeState is the state of the host node
        NodeState hm800NodeState = ( !_firmwareDevice.IsEnabled || _firmwareDevice.IsEnabling ) ? NodeState.PreOperational : NodeState.Operational;

        var data = new byte[] { (byte)hm800NodeState };
        // The state is the only payload byte; the fixed 52 is passed to CreateNmtData unchanged.
        return CanData.CreateNmtData(data, 52);
      }
    }

    /// <inheritdoc />
    protected override CanCommandType Type => CanCommandType.Write;

    /// <inheritdoc />
    public override void ProcessReply(CanDataReceivedEventArgs args)
    {
      Logger.Warn("HostHeartbeatCommand won't process reply, because it is not a handler.");
    }

    /// <inheritdoc />
    protected override DeviceCommandResult Send(bool isRetry, CanCommandType type, CanData data = null, int? timeout = null)
    {
      // Block HM800 heartbeat message if shutting down a device or when a device is disabled
      if (_firmwareDevice.IsEnabling || _firmwareDevice.IsEnabled)
      {
        return base.Send(isRetry, type, data, timeout);
      }
      else
      {
        Logger.Debug(_firmwareDevice.Name + " is disabled. Heartbeat will not be sent.");
        var deviceCommandResult = new DeviceCommandResult();
        deviceCommandResult.Complete(new Exception("Device is disabled. Heartbeat will not be sent."), true);
        return deviceCommandResult;
      }
    }
  }
}
