using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELBELIA.Alta.Exceptions;
using JS.Common.Units;
using Newtonsoft.Json;

namespace ELBELIA.Alta.Map
{
    /// <summary> Container class for a data trait. A <see cref="Trait"/> defines the data that is collected
    /// in the data field. </summary>
    [Serializable]
    public class Trait
    {
        /// <summary>
        /// A trait is a pick list exactly when its name starts with this prefix. For pick lists,
        /// the default value field holds the list serialized as JSON.
        /// </summary>
        public const string PickListPrefix = "_LIST_";

        /// <summary>
        /// Initializes a new instance of the <see cref="Trait" /> class and sets
        /// the name and trait. Units are initailzed to None. 
        /// </summary>
        /// <param name="name">             The name that should be referenced in the GEMS system. </param>
        /// <param name="dataType">         The type of data the trait represents. </param>
        public Trait( string name, DataType dataType )
            : this( name, name, dataType )
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Trait" /> class and sets
        /// the name and trait. Units are initailzed to None. 
        /// </summary>
        /// <param name="name">             The name that should be referenced in the GEMS system. </param>
        /// <param name="displayName">      User friendly version of the name.</param>
        /// <param name="dataType">         The type of data the trait represents. </param>
        public Trait(string name, string displayName, DataType dataType)
        {
            
            // Trait defaults to keyboard entry and to being non-repetitive.
            Repetitive = false;
            DataSource = TraitDataSource.Keyboard;
            // Name is set before DisplayName because the display name falls back to Name. A null
            // name throws NullReferenceException, and a name that is too long or empty throws
            // TraitException.
            Name = name;
            DisplayName = displayName;
            DataType = dataType;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value of this specific <see cref="Trait"/> should be
        /// obtained after collecting a sample.
        /// </summary>
        /// <value> True if this specific <see cref="Trait"/> should be obtained post plot, false if not. </value>
        public bool CollectPostPlot { get; set; }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public TraitDataSource DataSource { get; set; }

        /// <summary>
        /// Gets the DataType.
        /// </summary>
        /// <value>The DataType.</value>
        public DataType DataType { get; private set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value> The default value. </value>
        public object DefaultValue
        {
            get
            {
                // For pick lists the default is the first list entry, or null when no list has
                // been stored. The raw JSON is never returned from this property.
                if ( IsPickList )
                {
                    List<string> values = PickListValues;
                    return values == null ? null : values.FirstOrDefault();
                }
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the pick list values.
        /// </summary>
        /// <value>The pick list values.</value>
        ///         <exception cref="InvalidOperationException">The trait is not a pick list.</exception>
        public List<string> PickListValues
        {
            get
            {
                // The JSON is parsed again on each read, so the returned list is a copy and
                // editing it does not change the trait. A stored value that is not a string
                // deserializes from null.
                if ( IsPickList && _defaultValue != null )
                {
                    return JsonConvert.DeserializeObject<List<string>>(_defaultValue as string);
                }
                return null;
            }
            set
            {
                // The trait's type is decided by its name, which cannot change after construction,
                // so a trait without the prefix can never hold a list.
                if ( !IsPickList )
                {
                    throw new InvalidOperationException(Properties.Resource.Trait_must_be_prefixed_with_the_PickListPrefix);
                }

                if ( value == null )
                {
                    DefaultValue = null;
                    return;
                }
                // This assigns the field directly, because the DefaultValue setter would give the
                // same result. Example: ["A","B"] is stored as the string ["A","B"].
                string jsonValue = JsonConvert.SerializeObject(value);
                _defaultValue = jsonValue;
            }
        }
        /// <summary>
        /// Gets or sets the sample description. The default is an empty string.
        /// </summary>
        /// <value>The sample description.</value>
        /// <exception cref="TraitException">Thrown when assigned a value longer than Resource.DescriptionLengthError.Length</exception>
        public string Description {
            get { return _description; }
            set
            {
                if (value != null && value.Length > MaximumDescriptionLength)
                {
                    throw new TraitException(Properties.Resource.DescriptionLengthError);
                }
                _description = value;
            }
        }

        /// <summary>
        /// Gets or sets a user friendly name for the trait.
        /// </summary>
        /// <value>The display name of the trait.</value>
        public string DisplayName
        {
            get 
            {
                // When no display name is stored, pick lists show their name without the prefix.
                // Example: "_LIST_Color" shows as "Color".
                if (string.IsNullOrEmpty(_displayName))
                {
                    if (IsPickList && Name != null)
                    {
                        return Name.Replace(PickListPrefix, string.Empty);
                    }

                    return Name;
                }

                return _displayName; 
            }
            private set
            {
                // A null display name throws here. An empty one is stored and then falls back to
                // Name when read.
                if (value.Length > MaximumDisplayNameLength)
                {
                    // The value is cut to 47 characters and "..." is added, so it is exactly 50.
                    // The recursive assignment then passes the length check and ends.
                    DisplayName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", value.Substring(0, MaximumDisplayNameLength - TruncationSuffix.Length),
                                                TruncationSuffix);
                    return;
                }
                _displayName = value;  
            }
        }

        /// <summary>
        /// Gets the English units for the trait.
        /// </summary>
        /// <value>The units as an <see cref="JS.Common.Units.Unit"/></value>
        public Unit EnglishUnit { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Trait"/> should be hidden from the user.
        /// Most "hidden" traits correspond to pick lists and records on the bulk sample pass.
        /// </summary>
        /// <value>True if hidden, false if visible.</value>
        public bool Hidden { get; set; }

        /// <summary> Gets or sets the length. </summary>
        /// <value> The length. </value>
        /// <exception cref="TraitException">Thrown when assigned a negative value.</exception>
        public int Length
        {
            get { return _length; }
            set
            {
                if ( value < 0 )
                {
                    throw new TraitException( Properties.Resource.NegativeNumberError );
                }
                _length = value;
            }
        }

        /// <summary>
        /// Gets the metric units for the trait.
        /// </summary>
        /// <value>The units as an <see cref="JS.Common.Units.Unit"/></value>
        public Unit MetricUnit { get; private set; }

        /// <summary>
        /// Gets the name of the trait. It is used topically as a key to identify a specific 
        /// <see cref="Trait" />.
        /// </summary>
        /// <exception cref="TraitException">Thrown when assigned a name length of zero</exception>
        /// <exception cref="TraitException">Thrown when assigned a name longer than Resource.NameLengthError.Length</exception>
        /// <value> The name. </value>
        public string Name
        {
            get { return _name; }
            private set
            {
                // The limit is 50 characters inclusive. This matches the Template and SubMapInfo
                // name limits.
                if (value.Length > MaximumStringLength || value.Length == 0)
                {
                    throw new TraitException(Properties.Resource.NameLengthError);
                }
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets the post decimal precision.
        /// </summary>
        /// <value> The post decimal precision. </value>
        public int Precision { get; set; }

        /// <summary>
        /// Gets the raw units for the trait.
        /// </summary>
        /// <value>The units as an <see cref="JS.Common.Units.Unit"/></value>
        public Unit RawUnit { get; private set; }

        /// <summary> Gets or sets a value indicating whether the sample repetitve. </summary>
        /// <value> True if repetitive, false if not. </value>
        public bool Repetitive { get; set; }

        /// <summary>
        /// Gets or sets the type of the trait.
        /// </summary>
        /// <value> The type. </value>
        /// <exception cref="UnknownTraitTypeException">Thrown when assigned a value that doesn't indicate
        /// an int, float, string or date.</exception>
        public string TypeAsText
        {
            get
            {
                switch ( DataType )
                {
                    case DataType.Int:
                        return Properties.Resource.IntType;
                    case DataType.Float:
                        return Properties.Resource.FloatType;
                    case DataType.String:
                        return Properties.Resource.StringType;
                    case DataType.DateTime:
                        return Properties.Resource.DateTimeType;
                    default:
                        return Properties.Resource.UnknownTraitType_Trait_TypeAsText;
                }
            }
            set
            {
                // The comparison ignores case against the localized resource strings, so the
                // accepted text depends on the resources loaded.
                if ( String.Compare( value, Properties.Resource.IntType, StringComparison.OrdinalIgnoreCase ) == 0 )
                {
                    DataType = DataType.Int;
                }
                else if ( String.Compare( value, Properties.Resource.FloatType, StringComparison.OrdinalIgnoreCase ) == 0 )
                {
                    DataType = DataType.Float;
                }
                else if ( String.Compare( value, Properties.Resource.StringType, StringComparison.OrdinalIgnoreCase ) == 0 )
                {
                    DataType = DataType.String;
                }
                else if ( String.Compare( value, Properties.Resource.DateTimeType, StringComparison.OrdinalIgnoreCase ) == 0 )
                {
                    DataType = DataType.DateTime;
                }
                else
                {
                    throw new UnknownTraitTypeException( string.Format( CultureInfo.CurrentCulture,
                                                         Properties.Resource.UnknownTraitType__0, value ) );
                }
            }
        }

        /// <summary>
        /// Returns whether the name of the trait begins with the PickListPrefix.
        /// </summary>
        public bool IsPickList
        {
            // The prefix check uses StartsWith without a comparison type, so it is
            // culture-sensitive and case-sensitive.
            get { return Name.StartsWith(PickListPrefix); }
        }

        /// <summary> Gets the name comparer instance. </summary>
        /// <value> The name comparer. </value>
        public static IEqualityComparer<Trait> NameComparer
        {
            get { return NameComparerInstance; }
        }

        /// <summary> Gets the name type comparer instance. </summary>
        /// <value> The name type comparer. </value>
        public static IEqualityComparer<Trait> NameDataTypeComparer
        {
            get { return NameDataTypeComparerInstance; }
        }

        /// <summary>
        /// Sorts Traits by their name.
        /// </summary>
        /// <param name="x">First trait to compare.</param>
        /// <param name="y">Second trait to compare against.</param>
        /// <returns>Integer indicating x and y's sort order.</returns>
        public static int TraitNameComparer( Trait x, Trait y )
        {
            if ( x == null && y == null )
            {
                return 0;
            }

            // Nulls sort after every non-null trait.
            if ( x == null )
            {
                return 1;
            }

            if ( y == null )
            {
                return -1;
            }

            // Names are compared ordinally, so upper-case letters sort before lower-case ones.
            return String.Compare( x.Name, y.Name, StringComparison.Ordinal );
        }

        /// <summary>
        /// Sets the units for the <see cref="Trait"/>.
        /// </summary>
        /// <param name="commonUnit">The common unit across all three system.</param>
        public void SetUnits( Unit commonUnit )
        {
            SetUnits( commonUnit, commonUnit, commonUnit );
        }

        /// <summary>
        /// Sets the units for the <see cref="Trait"/>.
        /// </summary>
        /// <param name="rawUnit">The raw unit representing the value as read from the sensor.</param>
        /// <param name="metricUnit">The metric unit representing the same value.</param>
        /// <param name="englishUnit">The English unit of the same value.</param>
        public void SetUnits( Unit rawUnit, Unit metricUnit, Unit englishUnit )
        {
            RawUnit = rawUnit;
            MetricUnit = metricUnit;
            EnglishUnit = englishUnit;
        }

        /// <summary>
        /// Copies the default value.
        /// </summary>
        /// <param name="trait">The other trait who's DefaultValue this function should copy.</param>
        public void CopyDefaultValue(Trait trait)
        {
            // Only the raw field is copied, which keeps pick list JSON intact whatever pick list
            // state this trait has. A null trait throws.
            _defaultValue = trait._defaultValue;
        }

        /// <summary>
        /// Retrieves the raw default value.
        /// </summary>
        /// <returns>The raw default value, or an empty string if none is set.</returns>
        public string GetRawDefaultValue()
        {
            if ( _defaultValue == null )
            {
                return string.Empty;
            }
            // For pick lists this returns the stored JSON text, not the first entry.
            return Convert.ToString(_defaultValue);
        }

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>True if the Object is a Trait and their name, type, and length match, false if not.</returns>
        public override bool Equals( object obj )
        {
            // If parameter is null return false.
            if ( obj == null )
            {
                return false;
            }

            // If parameter can be cast as Trait compare the two
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }

            // The exact type is compared, so subclasses never equal a Trait.
            if ( obj.GetType() != typeof( Trait ) )
            {
                return false;
            }

            return Equals( (Trait)obj );
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // The name, data type and length make up identity. Description, units, precision
                // and the default value are ignored.
                var result = ( _name != null ? _name.GetHashCode() : 0 );
                result = ( result * 397 ) ^ DataType.GetHashCode();
                result = ( result * 397 ) ^ _length;

                return result;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string [] delim =
                {
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.NameEqualsParam, Name ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.DescriptionEqualsParam, Description ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.TypeEqualsParam, (short)DataType ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.LengthEqualsParam, Length ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.PrecisionEqualsParam, Precision ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.RepetitiveEqualsParam, Convert.ToSByte(Repetitive) ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.DataSourceEqualsParam, (short)DataSource ),
                    string.Format( CultureInfo.InvariantCulture, Properties.Resource.DefaultValueEqualsParam, DefaultValue)
                };
            return string.Join( Environment.NewLine, delim );
        }

        /// <summary> Determines whether the specified <see cref="Trait"/> is equal to this instance. </summary>
        /// <param name="other"> The <see cref="Trait"/> to compare with this instance. </param>
        /// <returns> True if the names, data types, and lengths match, false if not. </returns>
        public bool Equals( Trait other )
        {
            // If parameter is null return false.
            if ( ReferenceEquals( other, null ) )
            {
                return false;
            }

            if ( ReferenceEquals( this, other ) )
            {
                return true;
            }

            return Equals( other._name, _name ) && Equals( other.DataType, DataType ) && other._length == _length;
        }
        #endregion

        private object _defaultValue;
        private string _description;
        private int _length;
        private string _name;
        private string _displayName;

        /// <summary> Private implementation of the <see cref="Trait"/> name and data type comparer. </summary>
        /// <seealso cref="System.Collections.Generic.IEqualityComparer{T}" />
        private sealed class NameDataTypeEqualityComparer : IEqualityComparer<Trait>
        {
            public bool Equals( Trait x, Trait y )
            {
                if ( ReferenceEquals( x, y ) )
                {
                    return true;
                }
                if ( ReferenceEquals( x, null ) )
                {
                    return false;
                }
                if ( ReferenceEquals( y, null ) )
                {
                    return false;
                }
                if ( x.GetType() != y.GetType() )
                {
                    return false;
                }
                // The names are compared ignoring case, and GetHashCode hashes the upper-cased name
                // to match.
                return (x.DataType == y.DataType) && string.Equals(x._name.ToUpperInvariant(), y._name.ToUpperInvariant());
            }

            public int GetHashCode( Trait obj )
            {
                // Operator precedence makes this (hash * 397) ^ (int)DataType.
                return ( obj._name != null ? obj._name.ToUpperInvariant().GetHashCode() : 0 ) * 397 ^ (int) obj.DataType;
            }
        }

        /// <summary> Private implementation of the <see cref="Trait"/> name comparer. </summary>
        /// <seealso cref="System.Collections.Generic.IEqualityComparer{T}" />
        private sealed class TraitNameEqualityComparer : IEqualityComparer<Trait>
        {
            public bool Equals( Trait x, Trait y )
            {
                if ( ReferenceEquals( x, y ) )
                {
                    return true;
                }
                if ( ReferenceEquals( x, null ) )
                {
                    return false;
                }
                if ( ReferenceEquals( y, null ) )
                {
                    return false;
                }
                if ( x.GetType() != y.GetType() )
                {
                    return false;
                }
                // This nested comparer, which ignores case, is the one used by Trait.NameComparer.
                // It is separate from the public TraitNameEqualityComparer type, which is
                // case-sensitive.
                return string.Equals(x.Name.ToUpperInvariant(), y.Name.ToUpperInvariant());
            }

            public int GetHashCode( Trait obj )
            {
                // The hash uses the upper-cased name, matching Equals, which ignores case.
                return ( obj.Name != null ? obj.Name.ToUpperInvariant().GetHashCode() : 0 ) * 397;
            }
        }

        #region Operator Overrides

        /// <summary>
        /// Equality check for two <see cref="Trait"/> objects.
        /// </summary>
        /// <param name="left">The left side of the == operator.</param>
        /// <param name="right">The right side of the == operator.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==( Trait left, Trait right )
        {
            return Equals( left, right );
        }

        /// <summary>
        /// Non-equality check for two <see cref="Trait"/> objects.
        /// </summary>
        /// <param name="left">The left side of the != operator.</param>
        /// <param name="right">The right side of the != operator.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=( Trait left, Trait right )
        {
            return !Equals( left, right );
        }
        #endregion

        #region Constants

        private const int MaximumDescriptionLength = 200;

        private const int MaximumStringLength = 50;

        /// <summary>
        /// This must stay above the length of TruncationSuffix, otherwise the truncation Substring
        /// call gets a negative length.
        /// </summary>
        private const int MaximumDisplayNameLength = 50;

        private const string TruncationSuffix = "...";

        private static readonly IEqualityComparer<Trait> NameComparerInstance = new TraitNameEqualityComparer();
        private static readonly IEqualityComparer<Trait> NameDataTypeComparerInstance = new NameDataTypeEqualityComparer();

        #endregion
    }
}
