/*
 * Loads HM800 firmware files, which begin with a fixed-length INFOTAG text header followed by the
 * image written as hex text. ExtractInfo and ExtractVersion read only the header; FromFile also
 * decodes the hex body into Data and stores the result in the shared Cache by path. Header parsing
 * tries the current tag layout first and falls back to the legacy layout, which has no sub-product
 * or patch fields. GetFrames later splits Data into length-prefixed frames, which
 * HM800FirmwareUpdater sends one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    public class HM800Firmware
    {
        /// <summary>
        /// Header lengths in characters: the current INFOTAG spans 142 and the legacy one 120. The
        /// header readers fetch 120 first and read the remaining 22 only when the tag has not
        /// already closed.
        /// </summary>
        private const int InfoTagSize = 142;
        private const int LegacyInfoTagSize = 120;

        /// <summary>
        /// Keyed by the path string as given. FromFile checks it before opening the file, so a
        /// later load of a cached path returns the same instance. FromFile accesses it under
        /// lock(Cache).
        /// </summary>
        public static readonly Dictionary<string, HM800Firmware> Cache = new Dictionary<string, HM800Firmware>();

        /// <summary>
        /// Capture groups in order: 1 the compile date text before PROD, 2 product, 3 sub-product,
        /// 4 major, 5 minor, 6 patch, 7 build date, 8 build time, 9 build type. The match must
        /// start and end with :INFOTAG:.
        /// </summary>
        private static readonly Regex InfoTagRegex = new Regex(":INFOTAG:(.*)PROD:(.*)SUBP:(.*)MAJV:(.*)MINV:(.*)PATCHV:(.*)BDATE:(.*)BTIME:(.*)BTYPE:(.*):INFOTAG:", RegexOptions.Compiled);
        /// <summary>
        /// Legacy groups: 1 compile date, 2 product, 3 major, 4 minor, 5 build date, 6 build time,
        /// 7 build type; there is no SUBP or PATCHV.
        /// </summary>
        private static readonly Regex LegacyInfoTagRegex = new Regex(":INFOTAG:(.*)PROD:(.*)MAJV:(.*)MINV:(.*)BDATE:(.*)BTIME:(.*)BTYPE:(.*):INFOTAG:", RegexOptions.Compiled);
        /// <summary>
        /// Collapses runs of spaces so that a space-padded day, such as "Mar  7", still splits into
        /// single-space parts.
        /// </summary>
        private static readonly Regex MultipleSpacesRegex = new Regex("[ ]{2,}", RegexOptions.Compiled);

        public HM800Firmware(Version version, DateTime buildDate, DateTime compiledDate, BuildType buildType, byte[] data)
        {
            Version = version;
            BuildDate = buildDate;
            CompiledDate = compiledDate;
            BuildType = buildType;
            Data = data;
        }

        public DateTime BuildDate { get; private set; }
        public BuildType BuildType { get; private set; }
        public DateTime CompiledDate { get; private set; }
        public byte[] Data { get; private set; }
        public Version Version { get; private set; }
        public FirmwareProductType Product { get; private set; }
        public int SubProductNumber { get; private set; }

        /// <summary>
        /// Only GrainGage firmware with sub-product 0, 1 or 2 maps to a specific module, by casting
        /// the number. Any other product or number gives Generic; for example, GrainGage with
        /// sub-product 5 gives Generic.
        /// </summary>
        public FirmwareModuleTarget Module
        {
            get
            {
                if(Product != FirmwareProductType.GrainGage || SubProductNumber < 0 || SubProductNumber > 2)
                {
                    return FirmwareModuleTarget.Generic;
                }
                return (FirmwareModuleTarget)SubProductNumber;
            }
        }

        public static FirmwareVersion ExtractVersion(string firmwarePath)
        {
            var infoTag = ExtractInfo(firmwarePath);
            // Pairs the header's version with the release type derived from its build type.
            return new FirmwareVersion(infoTag.Version, (FirmwareReleaseType?)BuildTypeExtensions.ToReleaseType(infoTag.BuildType));
        }

        /// <summary>Reads the INFOTAG at the head of an HM800 firmware file.</summary>
        public static InfoTag ExtractInfo(string firmwarePath)
        {
            if(string.IsNullOrEmpty(firmwarePath))
                throw new ArgumentNullException("firmwarePath");
            if(!File.Exists(firmwarePath))
                throw new FileNotFoundException(Resources.DspFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);

            using(var stream = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using(var reader = new StreamReader(stream))
            {
                var tagChars = new char[InfoTagSize];
                reader.Read(tagChars, 0, LegacyInfoTagSize);
                // The first 120 characters cover a whole legacy tag. If characters 119 and 120 are
                // the "G:" that ends a closing ":INFOTAG:", the tag is complete. Otherwise the
                // next 22 characters are appended to reach the 142-character form.
                if(tagChars[LegacyInfoTagSize - 2] != 'G' || tagChars[LegacyInfoTagSize - 1] != ':')
                {
                    reader.Read(tagChars, LegacyInfoTagSize, InfoTagSize - LegacyInfoTagSize);
                }

                // In the legacy case the last 22 slots stay '\0'. The unanchored regex still
                // matches because the closing marker comes before them.
                return ParseInfoTag(new string(tagChars));
            }
        }

        public static HM800Firmware FromFile(string firmwarePath)
        {
            if(string.IsNullOrEmpty(firmwarePath))
                throw new ArgumentNullException("firmwarePath");
            if(!File.Exists(firmwarePath))
                throw new FileNotFoundException(Resources.DspFirmware_ExtractVersion_The_firmware_file_does_not_exist_, firmwarePath);

            // The cache check happens before the read, and the lock is released while the file is
            // read, so two threads loading the same path can both parse it.
            lock(Cache)
            {
                HM800Firmware cached;
                if(Cache.TryGetValue(firmwarePath, out cached))
                {
                    return cached;
                }
            }

            using(var stream = new FileStream(firmwarePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using(var reader = new StreamReader(stream))
            {
                var tagChars = new char[InfoTagSize];
                reader.Read(tagChars, 0, LegacyInfoTagSize);
                // This is the same header read as in ExtractInfo, and it leaves the reader at the
                // first hex character of the body.
                if(tagChars[LegacyInfoTagSize - 2] != 'G' || tagChars[LegacyInfoTagSize - 1] != ':')
                {
                    reader.Read(tagChars, LegacyInfoTagSize, InfoTagSize - LegacyInfoTagSize);
                }

                var infoTag = ParseInfoTag(new string(tagChars));

                var bytes = new List<byte>();
                var hexPair = new char[2];
                var pairCount = 0;
                int next;
                while((next = reader.Read()) >= 0)
                {
                    // Each two characters form one byte, for example "1F" gives 31. Line breaks in
                    // the hex text are skipped; an odd trailing character fails the load.
                    if(next == '\r' || next == '\n')
                    {
                        continue;
                    }
                    hexPair[pairCount++] = (char)next;
                    if(pairCount < 2)
                    {
                        continue;
                    }
                    pairCount = 0;
                    bytes.Add(byte.Parse(new string(hexPair), NumberStyles.HexNumber, CultureInfo.CurrentCulture));
                }
                if(pairCount != 0)
                {
                    throw new FormatException("The hex data has an odd number of characters.");
                }

                // Product and SubProductNumber are set through the initializer because the
                // constructor does not take them. A legacy tag yields the Generic value as its
                // sub-product.
                var firmware = new HM800Firmware(infoTag.Version, infoTag.Timestamp, infoTag.CompileTimestamp, infoTag.BuildType, bytes.ToArray())
                {
                    Product = (FirmwareProductType)infoTag.ProductNumber,
                    SubProductNumber = infoTag.SubProductNumber
                };

                lock(Cache)
                {
                    // If another thread cached this path during the read, that entry is kept, and
                    // this call still returns its own new instance.
                    if(!Cache.ContainsKey(firmwarePath))
                    {
                        Cache.Add(firmwarePath, firmware);
                    }
                    return firmware;
                }
            }
        }

        public Queue<byte[]> GetFrames()
        {
            var frames = new Queue<byte[]>();
            var offset = 0;
            while(offset < Data.Length)
            {
                // Each frame starts with a big-endian 16-bit length that excludes the two length
                // bytes, and the enqueued frame keeps that prefix. For example, bytes 0x01 0x04
                // give 260 + 2 = 262 bytes, and the next frame starts 262 bytes later.
                var frameLength = (Data[offset] << 8 | Data[offset + 1]) + 2;
                frames.Enqueue(ByteExtension.SubArray(Data, offset, frameLength));
                offset += frameLength;
            }
            return frames;
        }

        private static InfoTag ParseInfoTag(string tag)
        {
            var match = InfoTagRegex.Match(tag);
            if(!match.Success)
            {
                // A header that does not fit the current layout is retried as legacy. That attempt
                // throws InvalidFirmwareException if it also fails.
                return ParseLegacyInfoTag(tag);
            }

            var compiledDate = ParseCompiledDate(match.Groups[1].Captures[0].Value.Trim());
            var version = ParseVersion(match.Groups[4].Captures[0].Value.Trim(), match.Groups[5].Captures[0].Value.Trim(), match.Groups[6].Captures[0].Value.Trim());
            var productNumber = ParseProductNumber(match.Groups[2].Value.Trim());
            var subProductNumber = ParseSubProductNumber(match.Groups[3].Value.Trim());
            var buildDate = ParseBuildDate(match.Groups[7].Captures[0].Value.Trim(), match.Groups[8].Captures[0].Value.Trim());
            var buildType = ParseBuildType(match.Groups[9].Captures[0].Value.Trim());

            return new InfoTag(buildType, productNumber, subProductNumber, buildDate, version, compiledDate);
        }

        private static InfoTag ParseLegacyInfoTag(string tag)
        {
            var match = LegacyInfoTagRegex.Match(tag);
            if(!match.Success)
            {
                throw new InvalidFirmwareException(Resources.DspFirmware_ExtractVersion_The_info_tag_was_invalid_);
            }

            var compiledDate = ParseCompiledDate(match.Groups[1].Captures[0].Value.Trim());
            // Legacy tags carry no patch number, so passing null makes ParseVersion use 0.
            var version = ParseVersion(match.Groups[3].Captures[0].Value.Trim(), match.Groups[4].Captures[0].Value.Trim(), null);
            var productNumber = ParseProductNumber(match.Groups[2].Value.Trim());
            // The legacy tag has no SUBP field, so the sub-product number maps to the generic
            // module target.
            var subProductNumber = (int)FirmwareModuleTarget.Generic;
            var buildDate = ParseBuildDate(match.Groups[5].Captures[0].Value.Trim(), match.Groups[6].Captures[0].Value.Trim());
            var buildType = ParseBuildType(match.Groups[7].Captures[0].Value.Trim());

            return new InfoTag(buildType, productNumber, subProductNumber, buildDate, version, compiledDate);
        }

        private static DateTime ParseBuildDate(string dateString, string timeString)
        {
            // The build date is expected as a month abbreviation, a day and a year separated by
            // spaces. The time is expected as hours:minutes:seconds.
            var dateParts = MultipleSpacesRegex.Replace(dateString, " ").Split(' ');
            if(dateParts.Length != 3)
                throw new InvalidFirmwareException("The build date is invalid.");

            var timeParts = timeString.Split(':');
            if(timeParts.Length != 3)
                throw new InvalidFirmwareException("The build time is invalid.");

            try
            {
                var year = int.Parse(dateParts[2], CultureInfo.InvariantCulture);
                // Month names are matched as English abbreviations whatever the machine's culture
                // is.
                var month = DateTime.ParseExact(dateParts[0], "MMM", new CultureInfo("en-US")).Month;
                var day = int.Parse(dateParts[1], CultureInfo.InvariantCulture);
                var hour = int.Parse(timeParts[0], CultureInfo.InvariantCulture);
                var minute = int.Parse(timeParts[1], CultureInfo.InvariantCulture);
                var second = int.Parse(timeParts[2], CultureInfo.InvariantCulture);
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch(FormatException ex)
            {
                // Only FormatException is wrapped as InvalidFirmwareException; other exceptions
                // from the parsing propagate unchanged.
                throw new InvalidFirmwareException("The build date or time is invalid.", ex);
            }
        }

        private static BuildType ParseBuildType(string buildTypeString)
        {
            try
            {
                // Any integer is cast to BuildType as it is.
                return (BuildType)int.Parse(buildTypeString, CultureInfo.InvariantCulture);
            }
            catch(FormatException ex)
            {
                throw new InvalidFirmwareException("The build type is invalid.", ex);
            }
        }

        private static int ParseProductNumber(string productNumberString)
        {
            try
            {
                return int.Parse(productNumberString, CultureInfo.InvariantCulture);
            }
            catch(FormatException ex)
            {
                throw new InvalidFirmwareException("The product number is invalid.", ex);
            }
        }

        private static int ParseSubProductNumber(string subProductNumberString)
        {
            try
            {
                return int.Parse(subProductNumberString, CultureInfo.InvariantCulture);
            }
            catch(FormatException ex)
            {
                throw new InvalidFirmwareException("The sub-product number is invalid.", ex);
            }
        }

        private static DateTime ParseCompiledDate(string compiledDateString)
        {
            // The compiled date needs exactly five space-separated parts. The first part is not
            // read; the others are the month abbreviation, the day, the time as hh:mm:ss and the
            // year.
            var dateParts = MultipleSpacesRegex.Replace(compiledDateString, " ").Split(' ');
            if(dateParts.Length != 5)
                throw new InvalidFirmwareException("The compiled date was invalid.");

            var timeParts = dateParts[3].Split(':');
            if(timeParts.Length != 3)
                throw new InvalidFirmwareException("The compiled time was invalid.");

            try
            {
                var year = int.Parse(dateParts[4], CultureInfo.InvariantCulture);
                var month = DateTime.ParseExact(dateParts[1], "MMM", new CultureInfo("en-US")).Month;
                var day = int.Parse(dateParts[2], CultureInfo.InvariantCulture);
                var hour = int.Parse(timeParts[0], CultureInfo.InvariantCulture);
                var minute = int.Parse(timeParts[1], CultureInfo.InvariantCulture);
                var second = int.Parse(timeParts[2], CultureInfo.InvariantCulture);
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch(FormatException ex)
            {
                throw new InvalidFirmwareException("The compiled date is invalid.", ex);
            }
        }

        private static Version ParseVersion(string majorString, string minorString, string patchString = null)
        {
            try
            {
                var major = int.Parse(majorString, CultureInfo.InvariantCulture);
                var minor = int.Parse(minorString, CultureInfo.InvariantCulture);
                // A missing patch means 0, so a legacy major 2 and minor 7 give version 2.7.0.
                var patch = patchString != null ? int.Parse(patchString, CultureInfo.InvariantCulture) : 0;
                return new Version(major, minor, patch);
            }
            catch(FormatException ex)
            {
                throw new InvalidFirmwareException("The version number is invalid.", ex);
            }
        }

        /// <summary>
        /// Holds the parsed header fields. Timestamp is the BDATE/BTIME build moment, and
        /// CompileTimestamp comes from the text that precedes PROD.
        /// </summary>
        public struct InfoTag
        {
            public DateTime CompileTimestamp;
            public int ProductNumber;
            public int SubProductNumber;
            public Version Version;
            public DateTime Timestamp;
            public BuildType BuildType;

            public InfoTag(BuildType buildType, int productNumber, int subProductNumber, DateTime timestamp, Version version, DateTime compileTimestamp)
            {
                BuildType = buildType;
                ProductNumber = productNumber;
                SubProductNumber = subProductNumber;
                Timestamp = timestamp;
                Version = version;
                CompileTimestamp = compileTimestamp;
            }
        }
    }
}
