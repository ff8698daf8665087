using System;

namespace ELBELIA.Devices.Firmware
{
    /// <summary>How far a firmware build is released.</summary>
    public enum FirmwareReleaseType
    {
        None,
        Unknown,
        Unavailable,
        Debug,
        Development,
        Alpha,
        AlphaTest,
        Beta,
        BetaTest,
        NonRelease,
        Release,
        Standard,
        Stable,
        ReleaseToManufacturing
    }

    /// <summary>The build type a module reports with its build info.</summary>
    public enum BuildType
    {
        None = 0,
        Debug = 1,
        AlphaTest = 2,
        BetaTest = 3,
        ReleaseCandidate = 4,
        ReleaseToManufacturing = 5,
        NonRelease = 6
    }

    /// <summary>The product a firmware file is for (its product number).</summary>
    public enum FirmwareProductType
    {
        Unknown = 0,
        GrainGage = 1
    }

    /// <summary>The module a grain gage firmware file is for (its sub-product number).</summary>
    public enum FirmwareModuleTarget
    {
        Generic = 0,
        DSP = 1,
        Actuator = 2
    }

    /// <summary>
    /// A firmware version with its release type and build time. Versions compare by number.
    /// </summary>
    public class FirmwareVersion : IEquatable<FirmwareVersion>, IComparable<FirmwareVersion>
    {
        public FirmwareVersion(Version version, FirmwareReleaseType? releaseType = null)
        {
            Version = version ?? new Version();
            ReleaseType = releaseType;
        }

        public FirmwareVersion(Version version, DateTime buildTimestamp, FirmwareReleaseType? releaseType)
            : this(version, releaseType)
        {
            BuildDateTime = buildTimestamp;
        }

        public Version Version { get; }

        /// <summary>The release type; null when the module did not say.</summary>
        public FirmwareReleaseType? ReleaseType { get; }

        /// <summary>The build time; null when the version was given without one.</summary>
        public DateTime? BuildDateTime { get; }

        public DateTime BuildTimestamp => BuildDateTime ?? default;

        public int Major => Version.Major;

        public int Minor => Version.Minor;

        public bool Equals(FirmwareVersion other) => other is not null && Version.Equals(other.Version);

        public override bool Equals(object obj) => Equals(obj as FirmwareVersion);

        public override int GetHashCode() => Version.GetHashCode();

        public int CompareTo(FirmwareVersion other) => other is null ? 1 : Version.CompareTo(other.Version);

        public static bool operator ==(FirmwareVersion left, FirmwareVersion right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(FirmwareVersion left, FirmwareVersion right) => !(left == right);

        public static bool operator <(FirmwareVersion left, FirmwareVersion right) => left != null && left.CompareTo(right) < 0;

        public static bool operator >(FirmwareVersion left, FirmwareVersion right) => left != null && left.CompareTo(right) > 0;

        public static bool operator <=(FirmwareVersion left, FirmwareVersion right) => left == right || left < right;

        public static bool operator >=(FirmwareVersion left, FirmwareVersion right) => left == right || left > right;

        public override string ToString()
        {
            return ReleaseType == null || ReleaseType == FirmwareReleaseType.Release || ReleaseType == FirmwareReleaseType.Stable || ReleaseType == FirmwareReleaseType.None
                ? Version.ToString()
                : $"{Version} {ReleaseType}";
        }
    }

    /// <summary>
    /// The firmware version a device needs: at least a version, and with
    /// <see cref="SameMajorVersionRequired"/> also of its major version.
    /// </summary>
    public class FirmwareVersionRequirement
    {
        private FirmwareVersionRequirement(FirmwareVersion requiredVersion, bool sameMajorVersionRequired)
        {
            RequiredVersion = requiredVersion ?? throw new ArgumentNullException(nameof(requiredVersion));
            SameMajorVersionRequired = sameMajorVersionRequired;
        }

        public FirmwareVersion RequiredVersion { get; }

        public bool SameMajorVersionRequired { get; }

        public static FirmwareVersionRequirement ForMinimumVersion(FirmwareVersion minimumVersion, bool sameMajorVersionRequired = false)
        {
            return new FirmwareVersionRequirement(minimumVersion, sameMajorVersionRequired);
        }

        public bool IsSatisfiedBy(Version version)
        {
            if (version == null)
            {
                return false;
            }

            if (SameMajorVersionRequired && version.Major != RequiredVersion.Version.Major)
            {
                return false;
            }

            return version >= RequiredVersion.Version;
        }

        public bool IsSatisfiedBy(FirmwareVersion version) => IsSatisfiedBy(version?.Version);

        public override string ToString() => RequiredVersion.ToString();
    }
}
