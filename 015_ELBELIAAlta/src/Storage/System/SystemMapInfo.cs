/*
 * Holds a map's name, path, description and creation time, with setters that enforce length limits
 * by throwing MapException. A map can be built from a raw name and path, or from a
 * MapProjectIdentifier whose legacy file supplies the path. Equality and hashing compare the
 * description, name, path and creation time, so two instances with the same values are treated as
 * the same map.
 */
using System;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Storage.System
{
    public class SystemMapInfo
    {
        /// <summary>
        /// Limits checked by the Description, Path and Name setters; a value one character over
        /// throws MapException.
        /// </summary>
        private const int MaximumDescriptionLength = 200;
        private const int MaximumPathLength = 256;
        private const int MaximumStringLength = 50;
        private string _description;
        private string _name;
        private string _path;

        /// <summary>
        /// Name must be 1 to 50 characters and path at most 256; a null name or path throws
        /// NullReferenceException inside the setter, before the length check.
        /// </summary>
        public SystemMapInfo(string mapName, string path)
        {
            Name = mapName;
            Path = path;
            var now = DateTime.Now;
            // The current local time is cut to whole seconds, for example 10:15:30.742 becomes
            // 10:15:30, so sub-second differences never reach Equals or GetHashCode.
            CreationDate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }

        /// <summary>
        /// Chains to the name/path constructor, taking the path from the identifier's legacy file
        /// or using an empty string when there is none.
        /// </summary>
        public SystemMapInfo(MapProjectIdentifier mapProjectIdentifier, string description, DateTime? creationDate)
            : this(mapProjectIdentifier.Name, mapProjectIdentifier.TryGetLegacyFilePath(out var file) ? file.FullPath : string.Empty)
        {
            MapProjectIdentifier = mapProjectIdentifier;
            Description = description;
            // A null creationDate keeps the truncated current time set by the chained constructor.
            CreationDate = creationDate ?? CreationDate;
        }

        public MapProjectIdentifier MapProjectIdentifier { get; }

        public MapProjectIdentifier ProjectIdentifier => MapProjectIdentifier;

        public DateTime CreationDate { get; set; }

        public string Description
        {
            get { return _description; }
            set
            {
                // Null is accepted; 200 characters pass and 201 throw.
                if (value != null && value.Length > MaximumDescriptionLength)
                {
                    throw new MapException(Resource.DescriptionLengthError);
                }
                _description = value;
            }
        }

        public string Name
        {
            get { return _name; }
            private set
            {
                // Both an empty name and one over 50 characters are rejected.
                if (value.Length > MaximumStringLength || value.Length == 0)
                {
                    throw new MapException(Resource.NameLengthError);
                }
                _name = value;
            }
        }

        public string Path
        {
            get { return _path; }
            private set
            {
                // Unlike Name, an empty path is allowed.
                if (value.Length > MaximumPathLength)
                {
                    throw new MapException(Resource.FilePathLengthError);
                }
                _path = value;
            }
        }

        /// <summary>
        /// Routes through the static object.Equals, which handles null operands before calling the
        /// override below.
        /// </summary>
        public static bool operator ==(SystemMapInfo left, SystemMapInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SystemMapInfo left, SystemMapInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so an instance of a derived type never equals a
            // SystemMapInfo.
            if (obj.GetType() != typeof (SystemMapInfo))
            {
                return false;
            }
            return Equals((SystemMapInfo) obj);
        }

        /// <summary>
        /// Combines the same four values that Equals compares, multiplying by 397 between steps;
        /// unchecked lets the product wrap on overflow instead of throwing. MapProjectIdentifier is
        /// in neither, so instances that differ only by identifier hash and compare alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (_description != null ? _description.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (_name != null ? _name.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (_path != null ? _path.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ CreationDate.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(SystemMapInfo other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other._description, _description) && Equals(other._name, _name) && Equals(other._path, _path) &&
                   other.CreationDate.Equals(CreationDate);
        }
    }
}
