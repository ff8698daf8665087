/*
 * Holds the details of one sub-map: its own name, the name of the map it belongs to, an optional
 * description and a creation time. The constructor sends both names through private setters that
 * enforce a length of 1 to 50 characters, so no instance exists with an out-of-range name.
 * Equality and hashing compare all four properties, and the == and != operators use the same
 * comparison.
 */
using System;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// ChildMap Details
    /// </summary>
    public class SystemSubMapInfo
    {
        /// <summary>
        /// Descriptions of up to 200 characters are accepted, and a null description skips the
        /// check.
        /// </summary>
        private const int MaximumDescriptionLength = 200;

        private const int MaximumStringLength = 50;

        private string _name;
        private string _mapName;
        private string _description;

        public SystemSubMapInfo(string subMapName, string mapName)
        {
            Name = subMapName;
            MapName = mapName;
            var now = DateTime.Now;
            // Milliseconds are dropped, so a sub-map made at 10:15:30.742 records 10:15:30, and
            // that second-precision value is what Equals compares.
            CreationDate =  new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }

        public DateTime CreationDate { get; set; }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value != null && value.Length > MaximumDescriptionLength)
                {
                    throw new MapException(Resource.DescriptionLengthError);
                }
                _description = value;
            }
        }

        public string MapName
        {
            get { return _mapName; }
            private set
            {
                // Names must be non-null, and an empty name or one longer than 50 characters
                // raises MapException with the same name-length message that Name uses.
                if (value.Length > MaximumStringLength || value.Length == 0)
                {
                    throw new MapException(Resource.NameLengthError);
                }
                _mapName = value;
            }
        }

        public string Name
        {
            get { return _name; }
            private set
            {
                if (value.Length > MaximumStringLength || value.Length == 0)
                {
                    throw new MapException(Resource.NameLengthError);
                }
                _name = value;
            }
        }

        public static bool operator ==(SystemSubMapInfo left, SystemSubMapInfo right)
        {
            // Static object.Equals returns true when both sides are null and false when only one
            // is, and otherwise calls the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(SystemSubMapInfo left, SystemSubMapInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a derived class never equals a
            // SystemSubMapInfo.
            if (obj.GetType() != typeof(SystemSubMapInfo)) return false;
            return Equals((SystemSubMapInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = CreationDate.GetHashCode();
                // Each field is folded in by multiplying by 397 and XOR-ing; unchecked lets the
                // multiplication wrap on overflow, and null strings contribute 0.
                result = (result * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                result = (result * 397) ^ (MapName != null ? MapName.GetHashCode() : 0);
                result = (result * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                return result;
            }
        }

        public bool Equals(SystemSubMapInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.CreationDate.Equals(CreationDate) && Equals(other.Description, Description) && Equals(other.MapName, MapName) && Equals(other.Name, Name);
        }
    }
}
