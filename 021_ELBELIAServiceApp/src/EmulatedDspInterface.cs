using System;
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// Emulated DSP Interface
  /// </summary>
  public class EmulatedDspInterface : EmulatedModuleInterface, IDspInterface
  {
    /// <summary>
    /// Starts false. Unlike DspInterface, emulated termination works for any firmware version.
    /// </summary>
    private bool _canTerminationEnabled;
    private ChassisCoefficients _chassisCoefficients;
    private ModuleCoefficients _moduleCoefficients;
    private GrainGageType _type;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmulatedDspInterface"/> class.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <param name="serial">The serial.</param>
    /// <param name="firmwareVersion">The firmware version.</param>
    /// <param name="type">The type.</param>
    public EmulatedDspInterface(byte address, string serial, Version firmwareVersion, GrainGageType type) : base(address, serial, firmwareVersion)
    {
      // Starts from the Default coefficient sets rather than all zeros.
      _chassisCoefficients = ChassisCoefficients.Default;
      _moduleCoefficients = ModuleCoefficients.Default;
      _type = type;
    }

    /// <summary>
    /// Factories the reset.
    /// </summary>
    /// <returns>Task.</returns>
    public Task FactoryReset()
    {
      // Only waits one second. Stored coefficients, type and termination stay as they were.
      return Task.Delay(1000);
    }

    /// <summary>
    /// Sets the type of the grain gage.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>Task.</returns>
    public Task SetGrainGageType(GrainGageType type)
    {
      // Stored immediately, and the returned task is already complete.
      _type = type;
      return Task.CompletedTask;
    }

    /// <summary>
    /// Retrieves the CAN termination enabled.
    /// </summary>
    /// <returns>Task&lt;System.Boolean&gt;.</returns>
    public Task<bool> RetrieveCanTerminationEnabled()
    {
      return Task.FromResult(_canTerminationEnabled);
    }

    /// <summary>
    /// Retrieves the chassis coefficients.
    /// </summary>
    /// <returns>Task&lt;ChassisCoefficients&gt;.</returns>
    public Task<ChassisCoefficients> RetrieveChassisCoefficients()
    {
      // Returned by value, so changes the caller makes to the result do not alter the stored set.
      return Task.FromResult(_chassisCoefficients);
    }

    /// <summary>
    /// Retrieves the type of the grain gage.
    /// </summary>
    /// <returns>Task&lt;GrainGageType&gt;.</returns>
    public Task<GrainGageType> RetrieveGrainGageType()
    {
      return Task.FromResult(_type);
    }

    /// <summary>
    /// Retrieves the module coefficients.
    /// </summary>
    /// <returns>Task&lt;ModuleCoefficients&gt;.</returns>
    public Task<ModuleCoefficients> RetrieveModuleCoefficients()
    {
      return Task.FromResult(_moduleCoefficients);
    }

    /// <summary>
    /// Stores the CAN termination enabled.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> [enable].</param>
    /// <returns>Task.</returns>
    public Task StoreCanTerminationEnabled(bool enable)
    {
      _canTerminationEnabled = enable;
      return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the chassis coefficients.
    /// </summary>
    /// <param name="coefficients">The coefficients.</param>
    /// <returns>Task.</returns>
    public Task StoreChassisCoefficients(ChassisCoefficients coefficients)
    {
      _chassisCoefficients = coefficients;
      return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the module coefficients.
    /// </summary>
    /// <param name="coefficients">The coefficients.</param>
    /// <returns>Task.</returns>
    public Task StoreModuleCoefficients(ModuleCoefficients coefficients)
    {
      _moduleCoefficients = coefficients;
      return Task.CompletedTask;
    }

    /// <summary>
    /// Backups the settings asynchronous.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns>Task.</returns>
    /// <exception cref="NotSupportedException">Not available on emulated modules.</exception>
    public Task BackupSettings(Stream stream)
    {
      // Thrown directly from a non-async method, so the exception is raised at the call itself,
      // before any await. DspInterface instead returns a faulted task.
      throw new NotSupportedException("Setting save/restore is not available on emulated modules.");
    }

    /// <summary>
    /// Restores the settings asynchronous.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns>Task.</returns>
    /// <exception cref="NotSupportedException">Not available on emulated modules.</exception>
    public Task RestoreSettings(Stream stream)
    {
      throw new NotSupportedException("Setting save/restore is not available on emulated modules.");
    }
  }
}
