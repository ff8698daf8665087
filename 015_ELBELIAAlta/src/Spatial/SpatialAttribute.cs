/*
 * Wraps an identifier, trait or statistic object together with its name, its display name and a
 * type tag read from it, and gives the wrapper value equality on name and type. The static helpers
 * classify an object by testing its runtime type in the order Identifier, Trait, Statistic, and
 * the constructor uses them to fill its read-only properties. Three shared instances, built on
 * traits with reserved names, stand for the sequence number, quick note and collection date
 * attributes.
 */
using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Spatial
{
    public class SpatialAttribute : IEquatable<SpatialAttribute>
    {
        public bool Equals( SpatialAttribute other )
        {
            if ( other == null )
            {
                return false;
            }

            if ( ReferenceEquals( this, other ) )
            {
                return true;
            }

            // Equality ignores DisplayName and the wrapped object, so wrappers of two different
            // objects with the same name and type are equal. Names compare ordinally and
            // case-sensitively.
            return String.Equals( Name, other.Name ) && SpatialAttributeType == other.SpatialAttributeType;
        }

        public override bool Equals( object obj )
        {
            if ( ReferenceEquals( null, obj ) )
            {
                return false;
            }
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }
            // An exact runtime type match is required, so an instance of a derived class never
            // equals a base instance through this overload.
            if ( obj.GetType() != GetType() )
            {
                return false;
            }
            return Equals( (SpatialAttribute) obj );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses only Name and type, to match Equals. Unchecked lets the multiply by 397
                // wrap on overflow instead of throwing, and a null name contributes 0.
                return ( ( Name != null ? Name.GetHashCode() : 0 ) *
                          397 ) ^
                       (int) SpatialAttributeType;
            }
        }

        public static bool operator ==( SpatialAttribute left, SpatialAttribute right )
        {
            // Calls the static object.Equals, which returns true for two nulls and false for a
            // single null before it reaches the instance Equals.
            return Equals( left, right );
        }

        public static bool operator !=( SpatialAttribute left, SpatialAttribute right )
        {
            return !Equals( left, right );
        }

        public SpatialAttribute( object spatialAttribute )
        {
            // A null argument leaves Name and DisplayName null and the type at its default, while
            // Attribute stores the null.
            if ( spatialAttribute != null )
            {
                SpatialAttributeType = GetAttributeType( spatialAttribute );
                Name = GetAttributeName( spatialAttribute );
                DisplayName = GetAttributeDisplayName( spatialAttribute );
            }

            Attribute = spatialAttribute;
        }

        private static SpatialAttribute _collectionDate;
        private static SpatialAttribute _quickNote;
        private static SpatialAttribute _sequence;

        public static SpatialAttribute SequenceNumber
        {
            get
            {
                // Created on first read and then reused, so every caller shares the same instance.
                return _sequence ??
                       ( _sequence =
                         new SpatialAttribute( new Trait( "__SEQ#", Resource.Sequence, DataType.Int ) ) );
            }
        }

        public static SpatialAttribute QuickNote
        {
            get
            {
                return _quickNote ??
                       ( _quickNote =
                         new SpatialAttribute( new Trait( "__QuickNote",
                                                          Resource.Quick_Note,
                                                          DataType.String ) ) );
            }
        }

        public static SpatialAttribute CollectionDate
        {
            get
            {
                return _collectionDate ??
                       ( _collectionDate =
                         new SpatialAttribute( new Trait( "__Date/Time",
                                                          "Date/Time",
                                                          DataType.DateTime ) ) );
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; }

        /// <summary>
        /// Gets the type of the spatial attribute.
        /// </summary>
        /// <value>
        /// The type of the spatial attribute.
        /// </value>
        public SpatialAttributeType SpatialAttributeType { get; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public String DisplayName
        {
            get; private set;
        }

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <value>
        /// The attribute.
        /// </value>
        public object Attribute { get; }

        /// <exception cref="ArgumentOutOfRangeException">
        /// </exception>
        public static String GetAttributeName( object attribute )
        {
            // Each cast follows the type tag from GetAttributeType, so it matches the type that
            // was tested; an unrecognized object yields null.
            switch ( GetAttributeType( attribute ) )
            {
                case SpatialAttributeType.Identifier:
                    return ( (Identifier) attribute ).Name;

                case SpatialAttributeType.Trait:
                    return ( (Trait) attribute ).Name;

                case SpatialAttributeType.Statistic:
                    return ( (Statistic) attribute ).Name;

                case SpatialAttributeType.Unknown:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static String GetAttributeDisplayName( object attribute )
        {
            var identifier = attribute as Identifier;
            if ( identifier != null )
            {
                return identifier.DisplayName;
            }

            var trait = attribute as Trait;
            if ( trait != null )
            {
                return trait.DisplayName;
            }

            var statistic = attribute as Statistic;

            // An object that is none of the three types yields null through the null-conditional
            // access.
            return statistic?.DisplayName;
        }

        public static SpatialAttributeType GetAttributeType( object attribute )
        {
            // The tests run in the order Identifier, Trait, Statistic, so an object matching more
            // than one is tagged by the first; anything else, null included, is Unknown.
            var identifier = attribute as Identifier;
            if ( identifier != null )
            {
                return SpatialAttributeType.Identifier;
            }

            var trait = attribute as Trait;
            if ( trait != null )
            {
                return SpatialAttributeType.Trait;
            }

            var statistic = attribute as Statistic;

            return statistic != null ? SpatialAttributeType.Statistic : SpatialAttributeType.Unknown;
        }
    }
}
