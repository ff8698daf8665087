/*
 * A named plugin group with a display label. Identity is GroupName alone, so two groupings with
 * the same name but different display names are equal and hash alike.
 */
using System;

namespace ELBELIA.Plugins
{
    public class PluginGrouping : IEquatable<PluginGrouping>
    {
        public PluginGrouping(string groupName, string groupDisplayName)
        {
            GroupName = groupName;
            GroupDisplayName = groupDisplayName;
        }

        public string GroupDisplayName { get; private set; }

        public string GroupName { get; private set; }

        public bool Equals(PluginGrouping other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The comparison is ordinal and case-sensitive, so "h2" and "H2" are different groups.
            return string.Equals(GroupName, other.GroupName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type match is required here, while the typed Equals above also accepts
            // subclasses.
            if (obj.GetType() != GetType())
                return false;

            return Equals((PluginGrouping) obj);
        }

        public override int GetHashCode()
        {
            return GroupName == null ? 0 : GroupName.GetHashCode();
        }

        /// <summary>
        /// object.Equals handles nulls: two nulls are equal and one null is not; otherwise it
        /// defers to Equals(object).
        /// </summary>
        public static bool operator ==(PluginGrouping left, PluginGrouping right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(PluginGrouping left, PluginGrouping right)
        {
            return !object.Equals(left, right);
        }
    }
}
