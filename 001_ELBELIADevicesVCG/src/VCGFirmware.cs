using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ELBELIA.Devices.Firmware;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// A firmware image read from a text file. The file opens with an INFOTAG, in either the
    /// 142-character form or the 120-character legacy form, followed by hex digit pairs holding the
    /// image bytes.
    /// </summary>
    public class VCGFirmware
    {
        private const int InfoTagSize = 142;
        private const int LegacyInfoTagSize = 120;

        public VCGFirmware(Version version, DateTime buildDate, DateTime compiledDate, BuildType buildType, byte[] data)
        {
            Version = version;
            BuildDate = buildDate;
            CompiledDate = compiledDate;
            BuildType = buildType;
            Data = data;
        }

        #region Data Members

        /// <summary>
        /// Gets the date the firmware was built
        /// </summary>
        public DateTime BuildDate { get; private set; }

        /// <summary>
        /// Gets the type of build; test build, release, etc.
        /// </summary>
        public BuildType BuildType { get; private set; }

        /// <summary>
        /// Gets the date the firmware was compiled
        /// </summary>
        public DateTime CompiledDate { get; private set; }

        /// <summary>
        /// The raw, intel hex firmware data
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Gets the firmware version 
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets the product type
        /// </summary>
        public FirmwareProductType Product { get; private set; }

        /// <summary>
        /// Gets the sub product number
        /// </summary>
        public int SubProductNumber { get; private set; }

        /// <summary>
        /// Gets the module target
        /// </summary>
        public FirmwareModuleTarget Module
        {
            get
            {
                // Only GrainGage firmware maps its sub product number (0 through 2) straight onto
                // a module target. Any other product or number gives Generic.
                if (Product == FirmwareProductType.GrainGage)
                {
                    if (SubProductNumber >= 0 && SubProductNumber <= 2)
                    {
                        return (FirmwareModuleTarget) SubProductNumber;
                    }

                    return FirmwareModuleTarget.Generic;
                }

                return FirmwareModuleTarget.Generic;
            }
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Cache for firmware instances
        /// </summary>
        public static readonly Dictionary<string, VCGFirmware> Cache =
            new Dictionary<string, VCGFirmware>();

        /// <summary>
        /// Greedy groups inside one :INFOTAG: ... :INFOTAG: block. Group 1 is the compile date text
        /// before PROD, groups 2 to 9 are PROD, SUBP, MAJV, MINV, PATCHV, BDATE, BTIME and BTYPE.
        /// </summary>
        private static readonly Regex InfoTagRegex = new Regex(
            @":INFOTAG:(.*)PROD:(.*)SUBP:(.*)MAJV:(.*)MINV:(.*)PATCHV:(.*)BDATE:(.*)BTIME:(.*)BTYPE:(.*):INFOTAG:",
            RegexOptions.Compiled);

        /// <summary>
        /// The legacy layout has no SUBP and no PATCHV, so it has 7 captures instead of 9.
        /// </summary>
        private static readonly Regex LegacyInfoTagRegex = new Regex(
            @":INFOTAG:(.*)PROD:(.*)MAJV:(.*)MINV:(.*)BDATE:(.*)BTIME:(.*)BTYPE:(.*):INFOTAG:", RegexOptions.Compiled);

        /// <summary>
        /// Squeezes runs of spaces into one so a padded date such as "Mar  5 2019" splits into
        /// exactly three parts.
        /// </summary>
        private static readonly Regex MultipleSpacesRegex = new Regex(@"[ ]{2,}", RegexOptions.Compiled);

        /// <summary>
        /// Returns the firmware version from an intel hex file
        /// </summary>
        /// <param name="firmwarePath">The path to the intel hex file</param>
        /// <returns>The version</returns>
        /// <exception cref="ArgumentNullException">If firmwarePath is null or empty</exception>
        /// <exception cref="FileNotFoundException">If the firmware path does not exist</exception>
        /// <exception cref="InvalidFirmwareException">If the INFOTAG cannot be parsed</exception>
        public static FirmwareVersion ExtractVersion(string firmwarePath)
        {
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException(nameof(firmwarePath));
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Properties.Resources.VCGFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            using (var strm = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(strm))
                {
                    var readStuff = new char[InfoTagSize];
                    // The first 120 characters are read first. When they end in "G:", the closing
                    // marker of a legacy tag is already complete; otherwise 22 more characters are
                    // read to fill out the 142-character tag.
                    reader.Read(readStuff, 0, LegacyInfoTagSize);

                    if (readStuff[118] != 'G' || readStuff[119] != ':')
                    {
                        reader.Read(readStuff, LegacyInfoTagSize, 22);
                    }

                    var info = ParseInfoTag(new string(readStuff));

                    return new FirmwareVersion(info.Version, info.BuildType.ToReleaseType());
                }
            }
        }

        /// <summary>
        /// Returns the INFOTAG structure from an intel hex file
        /// </summary>
        /// <param name="firmwarePath">The path to the intel hex file</param>
        /// <returns>The INFOTAG structure</returns>
        /// <exception cref="ArgumentNullException">If firmwarePath is null or empty</exception>
        /// <exception cref="FileNotFoundException">If the firmware path does not exist</exception>
        /// <exception cref="InvalidFirmwareException">If the INFOTAG cannot be parsed</exception>
        public static InfoTag ExtractInfo(string firmwarePath)
        {
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException(nameof(firmwarePath));
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Properties.Resources.VCGFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            using (var strm = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(strm))
                {
                    var readStuff = new char[InfoTagSize];
                    reader.Read(readStuff, 0, LegacyInfoTagSize);

                    if (readStuff[118] != 'G' || readStuff[119] != ':')
                    {
                        reader.Read(readStuff, LegacyInfoTagSize, 22);
                    }

                    return ParseInfoTag(new string(readStuff));
                }
            }
        }

        /// <summary>
        /// Instantiates an instance of VCGFirmware
        /// </summary>
        /// <param name="firmwarePath">The path to the firmware intel hex file</param>
        /// <returns>A firmware insance</returns>
        /// <exception cref="ArgumentNullException">If firmwarePath is null or empty</exception>
        /// <exception cref="FileNotFoundException">If the firmware path does not exist</exception>
        /// <exception cref="InvalidFirmwareException">If the INFOTAG cannot be parsed</exception>
        /// <exception cref="FormatException">If the hex file cannot be parsed</exception>
        public static VCGFirmware FromFile(string firmwarePath)
        {
            // Arguments are checked before the cache lookup, so a path that is cached but no
            // longer exists on disk still throws.
            if (string.IsNullOrEmpty(firmwarePath))
            {
                throw new ArgumentNullException(nameof(firmwarePath));
            }

            if (!File.Exists(firmwarePath))
            {
                throw new FileNotFoundException(Properties.Resources.VCGFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);
            }

            // The lock is released while the file is parsed, so two threads can parse the same
            // path at once. Only the first result is stored, and the second caller gets its own
            // instance back.
            lock(Cache)
            {
                if (Cache.ContainsKey(firmwarePath))
                {
                    return Cache[firmwarePath];
                }
            }

            using (var strm = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new StreamReader(strm))
                {
                    // This reader must stay positioned just after the INFOTAG, because the hex
                    // data that follows is read from the same stream.
                    var readStuff = new char[InfoTagSize];
                    reader.Read(readStuff, 0, LegacyInfoTagSize);

                    if (readStuff[118] != 'G' || readStuff[119] != ':')
                    {
                        reader.Read(readStuff, LegacyInfoTagSize, 22);
                    }

                    var info = ParseInfoTag(new string(readStuff));

                    var data = new List<byte>();

                    var chars = new char[2];
                    var pairCount = 0;
                    int next;

                    // Every two characters form one hex byte, and line breaks in the file are
                    // skipped. A file that ends after an odd character fails with a FormatException.
                    while ((next = reader.Read()) >= 0)
                    {
                        if (next == '\r' || next == '\n')
                        {
                            continue;
                        }

                        chars[pairCount++] = (char) next;

                        if (pairCount < 2)
                        {
                            continue;
                        }

                        pairCount = 0;

                        var aByte = byte.Parse(new string(chars), NumberStyles.HexNumber, CultureInfo.CurrentCulture);

                        data.Add(aByte);
                    }

                    if (pairCount != 0)
                    {
                        throw new FormatException("The hex data has an odd number of characters.");
                    }

                    var result = new VCGFirmware(info.Version, info.Timestamp, info.CompileTimestamp,
                        info.BuildType, data.ToArray()){Product = (FirmwareProductType) info.ProductNumber, SubProductNumber = info.SubProductNumber};

                    lock (Cache)
                    {
                        if (!Cache.ContainsKey(firmwarePath))
                        {
                            Cache.Add(firmwarePath, result);
                        }
                    }

                    return result;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Splits the data into frames using the length prefix of each frame
        /// </summary>
        /// <returns>The frames in order</returns>
        public Queue<byte[]> GetFrames()
        {
            // Each frame starts with a big-endian 16-bit length that does not count the prefix
            // itself. For example, bytes 0x00 0x05 give a 7-byte frame, the 2 prefix bytes plus a
            // 5-byte body.
            var results = new Queue<byte[]>();

            int frameLength;

            var i = 0;

            while (i < Data.Length)
            {
                // The loop assumes the data is a back-to-back series of whole frames. A single
                // trailing byte would make Data[i + 1] go out of range.
                frameLength = ((Data[i] << 8) | (Data[i + 1])) + 2;

                results.Enqueue(Data.SubArray(i, frameLength));

                i += frameLength;
            }

            return results;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Parses the INFOTAG into it's member parts
        /// </summary>
        /// <param name="tag">The raw INFOTAG</param>
        /// <returns>A INFOTAG instance</returns>
        /// <exception cref="InvalidFirmwareException">If the INFOTAG is not properly formatted or cannot be parsed</exception>
        static InfoTag ParseInfoTag(string tag)
        {
            var match = InfoTagRegex.Match(tag);

            // The current form has 10 groups, counting group 0. A failed Regex match still reports
            // every group of the pattern, so this count does not tell a success from a failure. A
            // tag that does not match therefore hits Captures[0] on an empty capture collection
            // and throws ArgumentOutOfRangeException, not InvalidFirmwareException.
            if (match.Groups.Count != 10)
            {
                return ParseLegacyInfoTag(tag);
            }
            
            // The text before PROD is the compile date, expected as five space-separated fields.
            var compiledDate = ParseCompiledDate(match.Groups[1].Captures[0].Value.Trim());
            var version = ParseVersion(match.Groups[4].Captures[0].Value.Trim(),
                match.Groups[5].Captures[0].Value.Trim(), match.Groups[6].Captures[0].Value.Trim());
            var productNumber = ParseProductNumber(match.Groups[2].Value.Trim());
            var subProductNumber = ParseProductNumber(match.Groups[3].Value.Trim());
            var timestamp = ParseBuildDate(match.Groups[7].Captures[0].Value.Trim(),
                match.Groups[8].Captures[0].Value.Trim());

            var infoTag = new InfoTag(ParseBuildType(match.Groups[9].Captures[0].Value.Trim()),
                productNumber, subProductNumber, timestamp, version, compiledDate);

            return infoTag;
        }

        /// <summary>
        /// Parses the INFOTAG into it's member parts
        /// </summary>
        /// <param name="tag">The raw INFOTAG</param>
        /// <returns>A INFOTAG instance</returns>
        /// <exception cref="InvalidFirmwareException">If the INFOTAG is not properly formatted or cannot be parsed</exception>
        static InfoTag ParseLegacyInfoTag(string tag)
        {
            var match = LegacyInfoTagRegex.Match(tag);

            if (match.Groups.Count != 8)
            {
                throw new InvalidFirmwareException("The info tag was invalid.");
            }
            
            var compiledDate = ParseCompiledDate(match.Groups[1].Captures[0].Value.Trim());
            var version = ParseVersion(match.Groups[3].Captures[0].Value.Trim(),
                match.Groups[4].Captures[0].Value.Trim(), null);
            var productNumber = ParseProductNumber(match.Groups[2].Value.Trim());
            // The legacy layout has no SUBP, so the sub product number maps to the generic
            // module target.
            var subProductNumber = (int) FirmwareModuleTarget.Generic;
            var timestamp = ParseBuildDate(match.Groups[5].Captures[0].Value.Trim(),
                match.Groups[6].Captures[0].Value.Trim());

            var infoTag = new InfoTag(ParseBuildType(match.Groups[7].Captures[0].Value.Trim()),
                productNumber, subProductNumber, timestamp, version, compiledDate);

            return infoTag;
        }

        /// <summary>
        /// Parses the BDATE and BTIME elements into the build datetime
        /// </summary>
        /// <param name="dateString">The BDATE component</param>
        /// <param name="timeString">The BTIME component</param>
        /// <returns>The build datetime</returns>
        private static DateTime ParseBuildDate(string dateString, string timeString)
        {
            // Expects "MMM d yyyy": month name, then day, then year.
            var dateParts = MultipleSpacesRegex.Replace(dateString, " ").Split(' ');

            if (dateParts.Length != 3)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseBuildDate_The_build_date_is_invalid_);
            }

            var timeParts = timeString.Split(':');

            if (timeParts.Length != 3)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseBuildDate_The_build_time_is_invalid_);
            }

            try
            {
                var year = int.Parse(dateParts[2], CultureInfo.InvariantCulture);
                // The month is parsed as an English abbreviation, whatever the current culture is.
                var month = DateTime.ParseExact(dateParts[0], "MMM", new CultureInfo("en-US")).Month;
                var day = int.Parse(dateParts[1], CultureInfo.InvariantCulture);
                var hours = int.Parse(timeParts[0], CultureInfo.InvariantCulture);
                var minutes = int.Parse(timeParts[1], CultureInfo.InvariantCulture);
                var seconds = int.Parse(timeParts[2], CultureInfo.InvariantCulture);

                // Only FormatException is wrapped here. An out-of-range value such as month 13, or
                // an int overflow, escapes as its own exception type.
                return new DateTime(year, month, day, hours, minutes, seconds);
            }
            catch(FormatException e)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseBuildDate_The_build_date_or_time_is_invalid_, e);
            }
        }

        /// <summary>
        /// Parses the BTYPE element into the build type enumeration
        /// </summary>
        /// <param name="buildTypeString">The build type as text</param>
        /// <returns>The build type enumerated value</returns>
        private static BuildType ParseBuildType(string buildTypeString)
        {
            try
            {
                var value = int.Parse(buildTypeString, CultureInfo.InvariantCulture);

                // Enum.ToObject accepts any integer, so a number with no named BuildType member
                // still passes, and ToReleaseType later maps it to the default.
                return (BuildType) Enum.ToObject(typeof (BuildType), value);
            }
            catch (FormatException e)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseBuildType_The_build_type_is_invalid_, e);
            }
        }

        /// <summary>
        /// Parses the PROD and SUBP_NUM elements into the product integer
        /// </summary>
        /// <param name="productNumberString"></param>
        /// <returns>The product number</returns>
        private static int ParseProductNumber(string productNumberString)
        {
            try
            {
                return int.Parse(productNumberString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseProductNumber_The_product_number_is_invalid_, e);
            }
        }

        /// <summary>
        /// Parses the PROD and SUBP_NUM elements into the product integer
        /// </summary>
        /// <param name="subProductNumberString"></param>
        /// <returns>The sub product number</returns>
        private static int ParseSubProductNumber(string subProductNumberString)
        {
            try
            {
                return int.Parse(subProductNumberString, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseSubProductNumber_The_sub_product_number_is_invalid_, e);
            }
        }

        /// <summary>
        /// Parses the compiled date element of the INFOTAG
        /// </summary>
        /// <param name="compiledDateString">The compiled date as a string</param>
        /// <returns>The compiled date</returns>
        private static DateTime ParseCompiledDate(string compiledDateString)
        {
            var dateParts = MultipleSpacesRegex.Replace(compiledDateString, " ").Split(' ');

            // Expects five fields, with the month in field 1, the day in 2, the time in 3 and the
            // year in 4. Field 0 is never read.
            if (dateParts.Length != 5)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseCompiledDate_The_compiled_date_was_invalid_);
                    
            }

            var timeParts = dateParts[3].Split(':');

            if (timeParts.Length != 3)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseCompiledDate_The_compiled_time_was_invalid_);
            }

            try
            {
                var year = int.Parse(dateParts[4], CultureInfo.InvariantCulture);
                var month = DateTime.ParseExact(dateParts[1], "MMM", new CultureInfo("en-US")).Month;
                var day = int.Parse(dateParts[2], CultureInfo.InvariantCulture);
                var hours = int.Parse(timeParts[0], CultureInfo.InvariantCulture);
                var minutes = int.Parse(timeParts[1], CultureInfo.InvariantCulture);
                var seconds = int.Parse(timeParts[2], CultureInfo.InvariantCulture);

                return new DateTime(year, month, day, hours, minutes, seconds);
            }
            catch (FormatException e)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseCompiledDate_The_compiled_date_is_invalid_, e);
            }
        }

        /// <summary>
        /// Parses the version string into a version object
        /// </summary>
        /// <param name="majorString">The major version</param>
        /// <param name="minorString">The minor version</param>
        /// <param name="patchString">The patch version</param>
        /// <returns>The version object</returns>
        private static Version ParseVersion(string majorString, string minorString, string patchString = null)
        {
            try
            {
                var major = int.Parse(majorString, CultureInfo.InvariantCulture);
                var minor = int.Parse(minorString, CultureInfo.InvariantCulture);
                // Legacy tags have no patch, so they get patch 0. For example, MAJV 2 and MINV 7
                // give version 2.7.0.
                var patch = patchString != null ? int.Parse(patchString, CultureInfo.InvariantCulture) : 0;

                return new Version(major, minor, patch);
            }
            catch (FormatException e)
            {
                throw new InvalidFirmwareException(Properties.Resources.VCGFirmware_ParseVersion_The_version_number_is_invalid_, e);
            }
        }

        #endregion

        #region Structures

        /// <summary>
        /// Data structure containing the INFOTAG elements from the firmware
        /// </summary>
        public struct InfoTag
        {
            /// <summary>
            /// Build type
            /// </summary>
            public readonly BuildType BuildType;

            /// <summary>
            /// Date firmware was compiled
            /// </summary>
            public readonly DateTime CompileTimestamp;

            /// <summary>
            /// The product
            /// </summary>
            public readonly int ProductNumber;

            /// <summary>
            /// The sub product 
            /// </summary>
            public readonly int SubProductNumber;

            /// <summary>
            /// The Version
            /// </summary>
            public readonly Version Version;

            /// <summary>
            /// The date the firmware was built
            /// </summary>
            public readonly DateTime Timestamp;

            /// <summary>
            /// Instantiates an instance of this data structure
            /// </summary>
            public InfoTag(BuildType buildType, int productNumber, int subProductNumber, DateTime timestamp,
                Version version, DateTime compileTimestamp)
            {
                BuildType = buildType;
                ProductNumber = productNumber;
                SubProductNumber = subProductNumber;
                Timestamp = timestamp;
                Version = version;
                CompileTimestamp = compileTimestamp;
            }
        }

        #endregion
    }

    /// <summary>
    /// Extension methods for the BuildType enum
    /// </summary>
    public static class BuildTypeExtensions
    {
        /// <summary>
        /// Converts a build type into a firmware release type
        /// </summary>
        /// <param name="buildType">The build type</param>
        /// <returns>The firmware release type</returns>
        public static FirmwareReleaseType ToReleaseType(this BuildType buildType)
        {
            switch (buildType)
            {
                case BuildType.ReleaseToManufacturing:
                    return FirmwareReleaseType.Standard;

                case BuildType.AlphaTest:
                    return FirmwareReleaseType.Alpha;

                case BuildType.BetaTest:
                case BuildType.ReleaseCandidate:
                    return FirmwareReleaseType.Beta;

                case BuildType.Debug:
                case BuildType.NonRelease:
                    return FirmwareReleaseType.Debug;
            }

            // Any BuildType with no case above, including an undefined numeric value, maps to the
            // default FirmwareReleaseType.
            return default(FirmwareReleaseType);
        }
    }
}
