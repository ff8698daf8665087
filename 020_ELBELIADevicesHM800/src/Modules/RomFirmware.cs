using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ELBELIA.Devices.Firmware;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    ///     Base class that specifies the model for a firmware object that can be stored
    ///     in a module's ROM.
    /// </summary>
    public class RomFirmware
    {
        /// <summary>
        /// The firmware header size.
        /// </summary>
        protected const int HeaderSize = 120;
        /// <summary>
        /// Collapses runs of spaces so a padded day such as "Jan  5 2020" splits into exactly three
        /// parts.
        /// </summary>
        private static readonly Regex MultipleSpacesRegex = new Regex("[ ]{2,}", RegexOptions.Compiled);
        /// <summary>
        /// Decides whether the month name comes first ("Jan 5 2020") or second ("5 Jan 2020").
        /// </summary>
        private static readonly Regex IsTextRegex = new Regex("^[a-zA-Z]+$", RegexOptions.Compiled);

        /// <summary>
        ///     Initializes a new instance of the <see cref="RomFirmware" /> class.
        /// </summary>
        /// <param name="firmwareData">The firmware data.</param>
        /// <param name="version">The version.</param>
        /// <param name="buildTimeStamp">The build timestamp.</param>
        /// <param name="frameSize">Size of the frame.</param>
        public RomFirmware(byte[] firmwareData, Version version, DateTime buildTimeStamp, int frameSize)
        {
            Data = firmwareData;
            Version = version;
            BuildTimeStamp = buildTimeStamp;
            FrameSize = frameSize;
        }

        /// <summary>
        ///     Gets the build time.
        /// </summary>
        /// <value>
        ///     The build time.
        /// </value>
        public DateTime BuildTimeStamp { get; private set; }

        /// <summary>
        ///     Gets the firmware data.
        /// </summary>
        /// <value>
        ///     The data.
        /// </value>
        public byte[] Data { get; private set; }

        /// <summary>
        ///     Gets the size of the frame.
        /// </summary>
        /// <value>
        ///     The size of the frame.
        /// </value>
        public int FrameSize { get; private set; }

        /// <summary>
        ///     Gets the version.
        /// </summary>
        /// <value>
        ///     The version.
        /// </value>
        public Version Version { get; private set; }

        /// <summary>
        ///     Returns the firmware data as a collection of frames.
        /// </summary>
        /// <returns>
        ///     The firmware data as a group of frames.
        /// </returns>
        public Queue<byte[]> GetFrames()
        {
            var queue = new Queue<byte[]>();

            // Send firmware
            var currentFrameSize = FrameSize;
            // The last frame holds whatever is left. For example, 250 bytes with a frame size of
            // 100 gives frames of 100, 100 and 50. Empty data gives an empty queue.
            for (var index = 0; index < Data.Length; index += currentFrameSize)
            {
                // Verify we are maintaining the expected block size
                var remaining = Data.Length - index;
                if (remaining < currentFrameSize)
                {
                    currentFrameSize = remaining;
                }

                // Create individual frame
                queue.Enqueue(Data.SubArray(index, currentFrameSize));
            }

            return queue;
        }

        protected static DateTime ParseBuildDate(string dateString, string timeString)
        {
            // Replace multiple spaces with single space
            var date = MultipleSpacesRegex.Replace(dateString, " ").Split(' ');
            // Anything other than three date parts is rejected before parsing begins.
            if (date.Length != 3)
            {
                throw new InvalidFirmwareException("The build date is invalid.");
            }
            var time = timeString.Split(':');

            try
            {
                // Parse components
                var year = int.Parse(date[2]);
                var month = 0;
                int day;
                if (IsTextRegex.IsMatch(date[0]))
                {
                    // The en-US culture is fixed so English month abbreviations parse on any
                    // system locale.
                    month = DateTime.ParseExact(date[0], "MMM", new CultureInfo("en-US")).Month;
                    day = int.Parse(date[1]);
                }
                else
                {
                    month = DateTime.ParseExact(date[1], "MMM", new CultureInfo("en-US")).Month;
                    day = int.Parse(date[0]);
                }

                var hour = 0;
                var minute = 0;
                var second = 0;

                // A time without exactly three parts is treated as midnight, not as an error.
                if (time.Length == 3)
                {
                    hour = int.Parse(time[0]);
                    minute = int.Parse(time[1]);
                    second = int.Parse(time[2]);
                }

                return new DateTime(year, month, day, hour, minute, second);
            }
            catch (FormatException exp)
            {
                // Only FormatException is wrapped. An out-of-range day or month, or an overflowing
                // number, escapes as a different exception type.
                throw new InvalidFirmwareException("The build date or time is invalid.", exp);
            }
        }

        protected static Version ParseVersion(string versionString)
        {
            try
            {
                var versionComponents = versionString.Split('.');
                // This throw happens inside the try, but it is not a FormatException, so it passes
                // through unwrapped.
                if (versionComponents.Length != 3)
                {
                    throw new InvalidFirmwareException("The version number is invalid.");
                }

                var majorVersion = int.Parse(versionComponents[0]);
                var minorVersion = int.Parse(versionComponents[1]);
                var revisionVersion = int.Parse(versionComponents[2]);

                return new Version(majorVersion, minorVersion, revisionVersion);
            }
            catch (FormatException exp)
            {
                throw new InvalidFirmwareException("The version number is invalid.", exp);
            }
        }
    }
}
