using System;
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// DSP Module Interface
  /// </summary>
  public class DspInterface : ModuleInterface, IDspInterface
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DspInterface"/> class.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <param name="portManager">The port manager.</param>
    /// <param name="logger">The logger.</param>
    public DspInterface(byte address, ICanPortManager portManager, IDeviceLogger logger) : base(address, portManager, logger)
    {
    }

    /// <summary>
    /// Factories the reset.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task FactoryReset()
    {
      // Reset and the gage type store get 10000 ms instead of the default 5000.
      await PerformIo(() => Commands.FactoryReset.ExecuteReset().Await(10000));
    }

    /// <summary>
    /// Sets the type of the grain gage.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Task.</returns>
    public async Task SetGrainGageType(GrainGageType type)
    {
      await PerformIo(() => Commands.GrainGageType.StoreType(type).Await(10000));
    }

    /// <summary>
    /// Retrieves the CAN termination enabled.
    /// </summary>
    /// <returns>Task.</returns>
    /// <exception cref="InvalidOperationException">CAN termination control is only supported on 7-series firmware.</exception>
    public async Task<bool> RetrieveCanTerminationEnabled()
    {
      // This is checked before any bus I/O. In an async method the throw faults the returned task,
      // so it surfaces when awaited.
      if (!UseVcg) throw new InvalidOperationException("CAN termination control is only supported on 7-series firmware.");
      await PerformIo(() => VcgCommands.CanTermination.RetrieveTerminationEnabled().Await());
      // The value is read from the command after the await. Await throws on any wait failure, so
      // this line runs only after success.
      return VcgCommands.CanTermination.TerminationEnabled;
    }

    /// <summary>
    /// Retrieves the chassis coefficients.
    /// </summary>
    /// <returns>Task&lt;ChassisCoefficients&gt;.</returns>
    public async Task<ChassisCoefficients> RetrieveChassisCoefficients()
    {
      await PerformIo(() => Commands.ChassisCoefficients.Retrieve().Await());
      // Read after a successful wait.
      return Commands.ChassisCoefficients.Coefficients;
    }

    /// <summary>
    /// Retrieves the type of the grain gage.
    /// </summary>
    /// <returns>Task&lt;GrainGageType&gt;.</returns>
    public async Task<GrainGageType> RetrieveGrainGageType()
    {
      await PerformIo(() => Commands.GrainGageType.RetrieveType().Await());
      return Commands.GrainGageType.GrainGageType;
    }

    /// <summary>
    /// Retrieves the module coefficients.
    /// </summary>
    /// <returns>Task&lt;ModuleCoefficients&gt;.</returns>
    public async Task<ModuleCoefficients> RetrieveModuleCoefficients()
    {
      await PerformIo(() => Commands.ModuleCoefficients.Retrieve().Await());
      return Commands.ModuleCoefficients.Coefficients;
    }

    /// <summary>
    /// Stores the CAN termination enabled.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> [enable].</param>
    /// <returns>Task.</returns>
    /// <exception cref="InvalidOperationException">CAN termination control is only supported on 7-series firmware.</exception>
    public async Task StoreCanTerminationEnabled(bool enable)
    {
      if (!UseVcg) throw new InvalidOperationException("CAN termination control is only supported on 7-series firmware.");
      await PerformIo(() => VcgCommands.CanTermination.StoreTerminationEnabled(enable).Await());
    }

    /// <summary>
    /// Stores the chassis coefficients.
    /// </summary>
    /// <param name="coefficients">The coefficients.</param>
    /// <returns>Task.</returns>
    public async Task StoreChassisCoefficients(ChassisCoefficients coefficients)
    {
      await PerformIo(() => Commands.ChassisCoefficients.Store(coefficients).Await());
    }

    /// <summary>
    /// Stores the module coefficients.
    /// </summary>
    /// <param name="coefficients">The coefficients.</param>
    /// <returns>Task.</returns>
    public async Task StoreModuleCoefficients(ModuleCoefficients coefficients)
    {
      await PerformIo(() => Commands.ModuleCoefficients.Store(coefficients).Await());
    }

    /// <summary>
    /// Backups the settings.
    /// </summary>
    /// <param name="stream">The stream to write the backup data to.</param>
    /// <returns>Task.</returns>
    public async Task BackupSettings(Stream stream)
    {
      // Unlike the other operations, backup and restore are not wrapped in PerformIo.
      if (!UseVcg) throw new InvalidOperationException("Setting save/restore is only available on 7-series firmware.");
      await VcgCommands.BackupSettings(stream);
    }

    /// <summary>
    /// Restores the settings.
    /// </summary>
    /// <param name="stream">The stream to read the backup data from.</param>
    /// <returns>Task.</returns>
    public async Task RestoreSettings(Stream stream)
    {
      if (!UseVcg) throw new InvalidOperationException("Setting save/restore is only available on 7-series firmware.");
      await VcgCommands.RestoreSettings(stream);
    }
  }
}
