/*
 * Holds a named, typed identifier with a display name and a non-negative sort order. The name must
 * be 1 to 50 characters and cannot be changed after construction. Equality and hashing use only
 * the name and DataType, so two identifiers that differ only in display name or sort order compare
 * equal and share a hash code. ToString emits one formatted line per field.
 */
using System;
using System.Globalization;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Map
{
    public class Identifier
    {
        private const int MaximumNameLength = 50;
        private string _name;
        private int _sortOrder;
        private string _displayName;

        /// <summary>
        /// The assignment chain sets Name first, so an empty or over-long name throws before
        /// DisplayName is set; DisplayName then receives the same string.
        /// </summary>
        public Identifier(string name, DataType identifierType)
        {
            // set the display name to the name if it has not previously been set
            DisplayName = Name = name;
            DataType = identifierType;
        }

        /// <summary>
        /// If DisplayName is later set to null, the getter falls back to the name, or to an empty
        /// string when there is no name.
        /// </summary>
        public string DisplayName { get { return _displayName ?? (_displayName = _name ?? string.Empty); } set {_displayName = value;} }

        public DataType DataType { get; private set; }
        
        public string Name
        {
            get { return _name; }
            private set
            {
                if (value.Length > MaximumNameLength || value.Length == 0)
                {
                    throw new IdentifierException(Resource.NameLengthError);
                }

                _name = value;
            }
        }

        public int SortOrder
        {
            get { return _sortOrder; }
            set
            {
                if (value < 0)
                {
                    throw new IdentifierException(Resource.NegativeNumberError);
                }

                _sortOrder = value;
            }
        }

        #region Equals / GetHashCode
        public static bool operator ==(Identifier left, Identifier right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Identifier left, Identifier right)
        {
            return Equals(left, right) == false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Because the type must match exactly, an instance of a derived type never equals a
            // plain Identifier.
            if (obj.GetType() != typeof(Identifier)) return false;
            return Equals((Identifier)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((_name != null ? _name.GetHashCode() : 0) * 397) ^ DataType.GetHashCode();
            }
        }

        public bool Equals(Identifier other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other._name, _name)
                   && Equals(other.DataType, DataType);
        }
        #endregion

        /// <summary>
        /// DataType is written as its Int16 value and every line uses invariant culture, so the
        /// output does not change with the current locale.
        /// </summary>
        public string[] ToString()
        {
            return new[]
                       {
                           string.Format(CultureInfo.InvariantCulture, Resource.NameEqualsParameter_ToString_, Name),
                           string.Format(CultureInfo.InvariantCulture, Resource.TypeEqualsParameter_ToString_, (Int16)DataType),
                           string.Format(CultureInfo.InvariantCulture, Resource.SortOrderEqualsParameter_ToString_, SortOrder)
                       };
        }

    }
}
