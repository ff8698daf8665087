/*
 * Holds one recorded value of a named trait for a plot, tagged with a data type that says which of
 * the four typed value properties is filled. The static Create overloads pick the constructor by
 * the CLR type of the value and pass a null repetitive id when none is given. Empty records the
 * type without any value. The record stamps its creation time, can be flagged as exported, and
 * derives a TraitDataKey that groups values by plot, trait and day.
 */
using System;
using Newtonsoft.Json;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The [JsonProperty] mark on each stored property lets Json.NET write it and set it through
    /// the private setter.
    /// </summary>
    [JsonObject]
    public class TraitData
    {
        /// <summary>
        /// Sets everything but the value, so a record built only through this constructor, as Empty
        /// does, has all typed value properties null.
        /// </summary>
        internal TraitData(
            PlotKey plotKey,
            string traitName,
            DataType dataType,
            DateTime? repetitiveId)
        {
            PlotKey = plotKey;
            TraitName = traitName;
            DataType = dataType;
            RepetitiveId = repetitiveId;
            // Local time at construction; OverrideTimeStamp can replace it afterwards.
            TimeStamp = DateTime.Now;
        }

        internal TraitData(PlotKey plotKey, string traitName, DateTime? repetitiveId, string value)
            : this(plotKey, traitName, DataType.String, repetitiveId)
        {
            StringValue = value;
        }

        internal TraitData(PlotKey plotKey, string traitName, DateTime? repetitiveId, DateTime value)
            : this(plotKey, traitName, DataType.DateTime, repetitiveId)
        {
            DateTimeValue = value;
        }

        internal TraitData(PlotKey plotKey, string traitName, DateTime? repetitiveId, double value)
            : this(plotKey, traitName, DataType.Float, repetitiveId)
        {
            DecimalValue = value;
        }

        /// <summary>
        /// C# overload resolution decides the type. Create(plot, name, 5) lands here with
        /// DataType.Int, while Create(plot, name, 5.0) goes to the double overload and gets
        /// DataType.Float.
        /// </summary>
        internal TraitData(PlotKey plotKey, string traitName, DateTime? repetitiveId, int value)
            : this(plotKey, traitName, DataType.Int, repetitiveId)
        {
            NumericValue = value;
        }

        [JsonProperty]
        public DataType DataType
        {
            get;
            private set;
        }

        [JsonProperty]
        public DateTime? DateTimeValue
        {
            get;
            private set;
        }

        [JsonProperty]
        public double? DecimalValue
        {
            get;
            private set;
        }

        [JsonProperty]
        public bool Exported
        {
            get;
            private set;
        }

        [JsonProperty]
        public int? NumericValue
        {
            get;
            private set;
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
        public string StringValue
        {
            get;
            private set;
        }

        [JsonProperty]
        public DateTime TimeStamp
        {
            get;
            private set;
        }

        [JsonProperty]
        public string TraitName
        {
            get;
            private set;
        }

        public TraitDataKey TraitKey
        {
            // Builds a new key on each call. The key drops the time of day from RepetitiveId, so
            // two readings of the same trait and plot on one day share a key.
            get { return new TraitDataKey(TraitName, RepetitiveId, PlotKey); }
        }

        public static TraitData Create(PlotKey plotKey, string traitName, string value)
        {
            return Create(plotKey, traitName, null, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, DateTime? repetitiveId, string value)
        {
            return new TraitData(plotKey, traitName, repetitiveId, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, DateTime value)
        {
            return Create(plotKey, traitName, null, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, DateTime? repetitiveId, DateTime value)
        {
            return new TraitData(plotKey, traitName, repetitiveId, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, int value)
        {
            return Create(plotKey, traitName, null, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, DateTime? repetitiveId, int value)
        {
            return new TraitData(plotKey, traitName, repetitiveId, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, double value)
        {
            return Create(plotKey, traitName, null, value);
        }

        public static TraitData Create(PlotKey plotKey, string traitName, DateTime? repetitiveId, double value)
        {
            return new TraitData(plotKey, traitName, repetitiveId, value);
        }

        public static TraitData Empty(PlotKey plotKey, string traitName, DataType dataType)
        {
            return Empty(plotKey, traitName, dataType, null);
        }

        public static TraitData Empty(PlotKey plotKey, string traitName, DataType dataType, DateTime? repetitiveId)
        {
            return new TraitData(plotKey, traitName, dataType, repetitiveId);
        }

        /// <summary>
        /// Returns the property matching DataType, boxed, or null when the record was made by
        /// Empty. A DataType outside the four handled values throws ArgumentOutOfRangeException.
        /// </summary>
        public object Value
        {
            get
            {
                switch (DataType)
                {
                    case DataType.Int:
                        return NumericValue;
                    case DataType.Float:
                        return DecimalValue;
                    case DataType.DateTime:
                        return DateTimeValue;
                    case DataType.String:
                        return StringValue;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Nothing in the type clears this flag once it is set.
        /// </summary>
        public void MarkAsExported()
        {
            Exported = true;
        }

        public void OverrideTimeStamp(DateTime timeStamp)
        {
            TimeStamp = timeStamp;
        }
    }
}
