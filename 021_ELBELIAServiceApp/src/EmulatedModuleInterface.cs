using System;
using System.Threading.Tasks;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.ServiceApp
{
  /// <summary>
  /// Emulated Module Interface
  /// </summary>
  public class EmulatedModuleInterface : IModuleInterface
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EmulatedModuleInterface"/> class.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <param name="serial">The serial.</param>
    /// <param name="firmwareVersion">The firmware version.</param>
    public EmulatedModuleInterface(byte address, string serial, Version firmwareVersion)
    {
      // Nothing is validated; any serial, including null, is accepted.
      Address = address;
      Serial = serial;
      FirmwareVersion = firmwareVersion;
    }

    /// <summary>
    /// Occurs when [firmware update progress changed].
    /// </summary>
    public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressChanged;

    /// <summary>
    /// Gets or sets the address.
    /// </summary>
    /// <value>The address.</value>
    public byte Address { get; set; }

    /// <summary>
    /// Gets or sets the firmware version.
    /// </summary>
    /// <value>The firmware version.</value>
    public Version FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [in boot loader].
    /// </summary>
    /// <value><c>true</c> if [in boot loader]; otherwise, <c>false</c>.</value>
    public bool InBootLoader { get; set; }

    /// <summary>
    /// Gets or sets the serial.
    /// </summary>
    /// <value>The serial.</value>
    public string Serial { get; set; }

    /// <summary>
    /// Refreshes the firmware version.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task<Version> RefreshFirmwareVersion()
    {
      // The delays imitate bus round-trips so busy states are visible. The stored values come back
      // unchanged.
      await Task.Delay(100);
      return FirmwareVersion;
    }

    /// <summary>
    /// Refreshes the serial.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task<string> RefreshSerial()
    {
      await Task.Delay(1000);
      return Serial;
    }

    /// <summary>
    /// Sets the identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Task.</returns>
    public async Task SetNodeId(byte id)
    {
      // Address changes before the delay, so it already shows the new value while the task is
      // pending.
      Address = id;
      await Task.Delay(500);
    }

    /// <summary>
    /// Sets the serial.
    /// </summary>
    /// <param name="serial">The serial.</param>
    /// <returns>Task.</returns>
    public async Task SetSerial(string serial)
    {
      Serial = serial;
      await Task.Delay(500);
    }

    /// <summary>
    /// Updates the firmware version.
    /// </summary>
    /// <param name="firmwarePath">The firmware path.</param>
    /// <returns>Task.</returns>
    public async Task UpdateFirmwareVersion(string firmwarePath)
    {
      // Simulating a firmware update events:
      FirmwareUpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Connecting, 0, 10, new System.Collections.Generic.Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
      // The firmware path is ignored. Twelve 250 ms delays make the emulated update take about 3
      // s.
      for (var i = 0; i < 10; i++)
      {
        await Task.Delay(250);
        // Updating reports steps 0 to 9 of 10. Only Resetting and Finished report 10 of 10.
        FirmwareUpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Updating, i, 10, new System.Collections.Generic.Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
      }
      await Task.Delay(250);
      FirmwareUpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Resetting, 10, 10, new System.Collections.Generic.Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
      await Task.Delay(250);
      FirmwareUpdateProgressChanged?.Invoke(this, new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Finished, 10, 10, new System.Collections.Generic.Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
    }
  }
}
