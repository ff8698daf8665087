using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.Executors;

namespace ELBELIA.Devices.HM800.Modules.Actuators
{
  /// <summary>
  /// Actuator that represents the BDS cup located in the grain tank sampler.
  /// </summary>
  public class BDSCupActuator : Actuator
  {
    private readonly BDSActuatorCommandExecutor _bdsCommandExecutor;

    /// <summary>
    /// Initializes a new instance of the <see cref="BDSCupActuator"/> class.
    /// </summary>
    /// <param name="bdsCommandExecutor">The BDS actuator command executor.</param>
    /// <param name="deviceLogger">The device logger.</param>
    public BDSCupActuator(BDSActuatorCommandExecutor bdsCommandExecutor, IDeviceLogger deviceLogger)
      : base(bdsCommandExecutor, deviceLogger)
    {
      // The base constructor has already checked this argument, so a null executor throws there
      // first.
      if (bdsCommandExecutor == null)
        throw new ArgumentNullException("bdsCommandExecutor");

      _bdsCommandExecutor = bdsCommandExecutor;
      
      // Adding the test weight category lists this cup with the test weight settings.
      Categories.Add(ReservedPropertyGroupings.TestWeightCategory.CategoryName);
    }

    public override void RefreshSettings()
    {
      // do nothing - command executors won't do anything
    }

    protected override CommandExecutionState CloseActuator()
    {
      return _bdsCommandExecutor.CloseCup();
    }

    /// <summary>
    /// The cycle close and plain close send the same cup command; only the tracked pending state
    /// differs.
    /// </summary>
    protected override CommandExecutionState CycleCloseActuator()
    {
      return _bdsCommandExecutor.CloseCup();
    }

    /// <summary>
    /// The cycle open and plain open send the same cup command.
    /// </summary>
    protected override CommandExecutionState CycleOpenActuator()
    {
      return _bdsCommandExecutor.OpenCup();
    }

    protected override CommandExecutionState OpenActuator()
    {
      return _bdsCommandExecutor.OpenCup();
    }
  }
}
