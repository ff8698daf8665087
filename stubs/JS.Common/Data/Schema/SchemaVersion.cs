// Stand-in for the maker's JS.Common.Data.Schema: a database schema version (major.minor).
using System;

namespace JS.Common.Data.Schema
{
    public sealed class SchemaVersion : IEquatable<SchemaVersion>
    {
        public SchemaVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; }

        public int Minor { get; }

        public bool Equals(SchemaVersion other) => !ReferenceEquals(other, null) && Major == other.Major && Minor == other.Minor;

        public override bool Equals(object obj) => Equals(obj as SchemaVersion);

        public override int GetHashCode() => (Major * 397) ^ Minor;

        public override string ToString() => Major + "." + Minor;

        public static bool operator ==(SchemaVersion left, SchemaVersion right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(SchemaVersion left, SchemaVersion right) => !(left == right);
    }
}
