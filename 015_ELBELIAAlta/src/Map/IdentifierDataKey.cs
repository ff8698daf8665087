/*
 * Immutable key made from an identifier name and a PlotKey, with value equality so it can index
 * dictionaries and match across separate instances.
 */
using System;

namespace ELBELIA.Alta.Map
{
    public class IdentifierDataKey
    {
        public IdentifierDataKey(string identifierName, PlotKey plotKey)
        {
            // An empty name is also rejected with ArgumentNullException, so after construction
            // both properties are always non-null and the null guards in GetHashCode never take
            // their zero branch.
            if (String.IsNullOrEmpty(identifierName)) throw new ArgumentNullException("identifierName");
            if (plotKey == null) throw new ArgumentNullException("plotKey");

            IdentifierName = identifierName;
            PlotKey = plotKey;
        }

        public string IdentifierName { get; private set; }

        public PlotKey PlotKey { get; private set; }

        #region Equals and Hashcode

        public static bool operator ==(IdentifierDataKey left, IdentifierDataKey right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(IdentifierDataKey left, IdentifierDataKey right)
        {
            return Equals(left, right) == false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (IdentifierDataKey)) return false;
            return Equals((IdentifierDataKey) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the first hash by 397 before the XOR makes the result depend on
                // which field each hash came from.
                return ((IdentifierName != null ? IdentifierName.GetHashCode() : 0)*397) ^
                       (PlotKey != null ? PlotKey.GetHashCode() : 0);
            }
        }

        public bool Equals(IdentifierDataKey other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Names compare ordinally and case-sensitively, so "Row" and "row" give different
            // keys; PlotKey is compared with its own Equals.
            return Equals(other.IdentifierName, IdentifierName) && Equals(other.PlotKey, PlotKey);
        }

        #endregion
    }
}
