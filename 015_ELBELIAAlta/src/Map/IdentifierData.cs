/*
 * Pairs a value with the key of the identifier and plot it belongs to, and defines equality over
 * that key and value.
 */
namespace ELBELIA.Alta.Map
{
    public class IdentifierData
    {
        /// <summary>
        /// Values are stored as given, and nothing ties Value to IdentifierType.
        /// </summary>
        public IdentifierData(IdentifierDataKey identifierDataKey, object value, DataType identifierType)
        {
            IdentifierType = identifierType;
            IdentifierDataKey = identifierDataKey;
            Value = value;
        }

        public IdentifierDataKey IdentifierDataKey { get; private set; }
        public DataType IdentifierType { get; private set; }
        public object Value { get; private set; }

        #region Equals and HashCode
        public static bool operator ==(IdentifierData left, IdentifierData right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(IdentifierData left, IdentifierData right)
        {
            return Equals(left, right) == false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (IdentifierData)) return false;
            return Equals((IdentifierData) obj);
        }

        /// <summary>
        /// IdentifierType takes part in neither the hash nor Equals, so data differing only in type
        /// compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((IdentifierDataKey != null ? IdentifierDataKey.GetHashCode() : 0)*397) ^
                       (Value != null ? Value.GetHashCode() : 0);
            }
        }

        public bool Equals(IdentifierData other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Values are compared with their own Equals after boxing, so a boxed int 5 and a boxed
            // double 5.0 are not equal.
            return Equals(other.IdentifierDataKey, IdentifierDataKey) && Equals(other.Value, Value);
        }
        #endregion
    }
}
