using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules {

    /// <summary>
    /// Dsp Firmware object class
    /// </summary>
    public class DspFirmware : RomFirmware {
        #region Constants and Fields

        /// <summary>
        /// Firmware data is handed to the base class in frames of this many bytes.
        /// </summary>
        private const int DspFrameSize = 500;

        /// <summary>
        /// Matches the ASCII info tag in the file header; groups 1 to 3 capture the version, build
        /// date and build time text.
        /// </summary>
        private static readonly Regex InfoTagRegex = new Regex(
            ":INFOTAG:\\s+DSP_VERSION:(.*)BDATE:(.*)BTIME:(.*)", RegexOptions.Compiled);

        #endregion
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="DspFirmware" /> class.</summary>
        /// <param name="firmwareData">firmware data</param>
        /// <param name="version"> firmware version </param>
        /// <param name="buildTimeStamp">Firmware build time/date</param>
        public DspFirmware(byte[] firmwareData, Version version, DateTime buildTimeStamp)
            : base(firmwareData, version, buildTimeStamp, DspFrameSize)
        {
            
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the fw version from the provided firmware file. Throws InvalidFirmwareException if there
        /// is a problem
        /// </summary>
        /// <param name="firmwarePath">The firmware path.</param>
        /// <returns>firmware version</returns>
        /// <exception cref="FileNotFoundException">firmware path is empty</exception>
        /// <exception cref="InvalidFirmwareException">The firmware file is invalid</exception>
        public static FirmwareVersion ExtractVersion(string firmwarePath)
        {
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException("firmwarePath");
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Resources.DspFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            using (var stream = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var binaryReader = new BinaryReader(stream))
            {
                // The info tag lives in the first 120 bytes; a shorter file yields fewer bytes and
                // an empty or partial header rather than an exception here.
                var header = binaryReader.ReadBytes(120);
                var asciiHeader = Encoding.ASCII.GetString(header);
                // Trailing NUL padding is stripped first, then whitespace, so a zero-filled header
                // tail does not reach the regex.
                asciiHeader = asciiHeader.TrimEnd(new char[1]).Trim();
                var m = InfoTagRegex.Match(asciiHeader);
                // Groups.Count is 4 for this pattern even when the match fails, so a missing tag
                // is not caught here and surfaces at the Captures[0] access below.
                if (m.Groups.Count != 4)
                {
                    throw new InvalidFirmwareException(Resources.DspFirmware_ExtractVersion_The_info_tag_was_invalid_);
                }

                var version = ParseVersion(m.Groups[1].Captures[0].Value.Trim());

                var fw = new FirmwareVersion(version, FirmwareReleaseType.Release);
                return fw;
            }
        }

        /// <summary>
        /// Create a DSP firmware object from a file. Throws InvalidFirmwareException if there
        /// is a problem
        /// </summary>
        /// <param name="firmwarePath">the file path to the fw</param>
        /// <returns>The DSP firmware object</returns>
        /// <exception cref="FileNotFoundException">If file not found</exception>
        /// <exception cref="InvalidFirmwareException">If invalid firmware file</exception>
        /// <exception cref="ArgumentNullException">If firmware file path null or empty</exception>
        public static DspFirmware FromFile(string firmwarePath)
        {
            // Same path and header checks as ExtractVersion; keep both in step if the header
            // layout changes.
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException("firmwarePath");
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Resources.DspFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            using (   var fileStream = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (   var binaryReader = new BinaryReader(fileStream))
            {
                // The header is read through the same reader, so the stream is left at byte 120
                // for the payload read below.
                var header = binaryReader.ReadBytes(120);
                var asciiHeader = Encoding.ASCII.GetString(header);
                asciiHeader = asciiHeader.TrimEnd(new char[1]).Trim();
                var m = InfoTagRegex.Match(asciiHeader);
                if (m.Groups.Count != 4)
                {
                    throw new InvalidFirmwareException(Resources.DspFirmware_ExtractVersion_The_info_tag_was_invalid_);
                }

                var version = ParseVersion(m.Groups[1].Captures[0].Value.Trim());
                // Build date and time come from separate tag groups and are combined into one time
                // stamp.
                var buildTimeStamp = ParseBuildDate(m.Groups[2].Captures[0].Value.Trim(), m.Groups[3].Captures[0].Value.Trim());

                // Everything after the 120-byte header is the payload; the int cast limits files
                // to under 2 GB.
                var data = binaryReader.ReadBytes((int)(binaryReader.BaseStream.Length - 120L));

                // The last four bytes hold the expected checksum as a little-endian (on x86)
                // unsigned 32-bit value and are kept inside the data passed to the firmware
                // object.
                var existingChecksum = BitConverter.ToUInt32(data, data.Length - 4);

                // The checksum is the plain byte sum of the payload, excluding the trailing four
                // bytes; for example bytes 01 02 03 give 6. The sum is an int, so it would wrap
                // past int.MaxValue.
                var sum = 0;
                for (var i = 0; i < data.Length - 4; i++)
                {
                    sum += data[i];
                }

                if (existingChecksum != sum)
                {
                    throw new InvalidFirmwareException("The firmware checksum is invalid.");
                }

                var fw = new DspFirmware(data, version, buildTimeStamp);
                return fw;
            }
        }

        #endregion
    }
}
