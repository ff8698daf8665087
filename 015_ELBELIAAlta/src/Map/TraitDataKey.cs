/*
 * Identifies a trait value by plot, trait name and calendar day, with equality and hashing over
 * those three parts so keys can be used in dictionaries and sets.
 */
using System;
using Newtonsoft.Json;

namespace ELBELIA.Alta.Map
{
    [JsonObject]
    public class TraitDataKey
    {
        public TraitDataKey(string traitName, PlotKey plotKey)
            : this(traitName, null, plotKey)
        {
        }

        public TraitDataKey(string traitName, DateTime? repetitiveId, PlotKey plotKey)
        {
            PlotKey = plotKey;
            TraitName = traitName;
            // Keeps only the date part, so any two times on the same day give equal keys; the
            // DateTime kind is preserved.
            if (repetitiveId.HasValue)
                RepetitiveId = repetitiveId.Value.Date;
            else
                RepetitiveId = null;
        }

        [JsonProperty]
        public PlotKey PlotKey
        {
            get;
            private set;
        }

        [JsonProperty]
        public DateTime? RepetitiveId
        {
            get;
            private set;
        }

        [JsonProperty]
        public String TraitName
        {
            get;
            private set;
        }

        public static bool operator ==(TraitDataKey left, TraitDataKey right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TraitDataKey left, TraitDataKey right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so an instance of a derived key never equals a
            // plain TraitDataKey.
            if (obj.GetType() != GetType())
                return false;
            return Equals((TraitDataKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (PlotKey != null ? PlotKey.GetHashCode() : 0);
                // A null RepetitiveId hashes to 0, consistent with Nullable equality, under which
                // two nulls are equal.
                hashCode = (hashCode * 397) ^ RepetitiveId.GetHashCode();
                hashCode = (hashCode * 397) ^ (TraitName != null ? TraitName.GetHashCode() : 0);
                return hashCode;
            }
        }

        protected bool Equals(TraitDataKey other)
        {
            // TraitName comparison is ordinal and case-sensitive, and PlotKey equality follows
            // PlotKey's own Equals.
            return Equals(PlotKey, other.PlotKey) && RepetitiveId.Equals(other.RepetitiveId) && string.Equals(TraitName, other.TraitName);
        }
    }
}
