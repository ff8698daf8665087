using DorneBex.Core;
using DorneBex.Core.Windows;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Management;
using System.Runtime.Versioning;
using System.Text;
using Windows.Storage.Streams;
using Windows.System.Profile;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Machine ID provider implementation. The machine ID is platform-specific.
/// </summary>
/// <remarks>
/// .NET MAUI / WPF. On WPF, the methodology uses WMI, and thus has a Windows Only restriction.
/// Much of this was extracted from v1 of AltaLicensing.Core.MachineManagement
/// </remarks>
[Injectable<IMachineIdProvider>(InjectAs.Singleton)]
public class MachineIdProvider : IMachineIdProvider
{
    // Injected dependencies
    private readonly ILogger<MachineIdProvider> _logger;

    /// <summary>
    /// Creates a new instance of the <see cref="MachineIdProvider"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public MachineIdProvider(ILogger<MachineIdProvider> logger)
    {
        _logger = logger.ThrowIfNull();
    }

    /// <inheritdoc />
    public string GetUserName()
    {
        return Environment.UserName;
    }

    /// <inheritdoc />
    public string GetDeviceName()
    {
        return Environment.MachineName;
    }

    /// <summary>
    /// Builds the machine ID.
    /// </summary>
    /// <returns>A <see cref="string"/>.</returns>
    private string TryBuildMachineId()
    {
        try
        {
            // The Windows publisher-scoped system ID is preferred; the volume serial is used only
            // when this is unavailable, too short, or throws.
            SystemIdentificationInfo? sysInfo = SystemIdentification.GetSystemIdForPublisher();
            if (sysInfo != null && (sysInfo.Id?.Length > 12))
            {
                // returns an odd MachineId with dashes in it (much like a MAC address):
                // For example: 07-02-02-00-FF-FB-EB-BF-10-3C-A4-B6
                using DataReader reader = DataReader.FromBuffer(sysInfo.Id);

                // The buffer is copied out in full; with 12 bytes it formats as "07-02-...-B6", 35
                // characters, 24 once the dashes are removed.
                var bytes = new byte[sysInfo.Id.Length];
                reader.ReadBytes(bytes);
                var machineId = BitConverter.ToString(bytes);
                // Any ID passing the length check above yields at least 13 bytes, so this check
                // always holds at that point.
                if (machineId.Length >= 12)
                {
                    // remove the dashes
                    machineId = machineId.Replace("-", string.Empty);
                    return machineId;
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure from the Windows API path, not only missing support, lands here and
            // switches to the volume serial.
            _logger.LogWarning(ex, $"Failed to get machine ID through Windows 10 APIs.  Falling back to volume ID method");
        }

        return GetVolumeSerial();
    }

    /// <summary>
    /// Get the Volume Serial Number that identifies this instance uniquely
    /// </summary>
    /// <returns><![CDATA[string]]></returns>
    public static string GetVolumeSerial()
    {
        // The root of the shared Documents folder, typically the system drive, is the volume whose
        // serial is read.
        string driveLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));

        var volumeNameBuffer = new StringBuilder(256);
        var fileSystemNameBuffer = new StringBuilder(256);
        uint volSerialNo = 0, maxCompLength = 0, fileSystemFlags = 0;

        // Ignoring the return value. We fall back to serial only if everything else fails.
        NativeMethodsExt.GetVolumeInformation(driveLetter, volumeNameBuffer, 256, ref volSerialNo, ref maxCompLength, ref fileSystemFlags, fileSystemNameBuffer, 256);

        // Example: serial 0x1A2B3C4D becomes "00001A2B3C4D", 12 characters. A failed lookup leaves
        // the serial at 0, giving "000000000000".
        var serialNumber = string.Concat("0000", volSerialNo.ToString("x").ToUpper()).PadLeft(12, '0');

        return serialNumber;
    }
}
