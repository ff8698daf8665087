/*
 * Converts rows of the Trait table into Trait objects and writes Trait objects back into settable
 * records. Fixed columns are read and written by position through the ordinal constants. The
 * optional columns, Hidden, CollectPostPlot, DisplayName and the three unit columns, are reached
 * by column name, so a row without them still loads with fallback values. ConvertRecord turns the
 * stored default-value string into a value typed by the trait's DataType and resolves unit names
 * through GetUnit. FillRecord writes the name and type only for new records. The class keeps no
 * state between calls.
 */
using System;
using System.Data;
using ELBELIA.Alta.Map;
using ELBELIA.Devices;
using JS.Common.Data;
using JS.Common.Data.SqlCe;
using JS.Common.Units;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Provides mapping of the Trait table in a SQL Server Compact database.
    /// </summary>
    public class TraitTableMapper
    {
        #region Fields

        /// <summary>The name of the Trait primary key.</summary>
        public static readonly string PrimaryKey = "PK_Trait_Name";

        /// <summary>The name of the Trait table.</summary>
        public static readonly string TableName = "Trait";
        /// <summary>
        /// Positional column indexes into the Trait table; these must match the table's column
        /// order, because every fixed field is read and written by index.
        /// </summary>
        private const int DataSourceOrdinal = 6;
        private const int DefaultValueOrdinal = 7;
        private const int DescriptionOrdinal = 1;
        private const int LengthOrdinal = 3;
        private const int NameOrdinal = 0;
        private const int PrecisionOrdinal = 4;
        private const int RepetitiveOrdinal = 5;
        private const int TypeOrdinal = 2;

        /// <summary>
        /// Column names for fields found by name through the Try methods and TryGetOrdinal instead
        /// of by position; DisplayNameField is internal, so other classes in this assembly can use
        /// it too.
        /// </summary>
        private const string HiddenField = "Hidden";
        private const string CollectPostPlotField = "CollectPostPlot";
        internal const string DisplayNameField = "DisplayName";
        private const string RawUnitField = "RawUnit";
        private const string MetricUnitField = "MetricUnit";
        private const string EnglishUnitField = "EnglishUnit";

        #endregion Fields

        #region Methods

        /// <summary>
        /// Converts an <see cref="IDataRecord"/> to a <see cref="Trait"/>.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> containing the data.</param>
        /// <returns>A <see cref="Trait"/> created from the supplied record.</returns>
        public Trait ConvertRecord(IDataRecord record)
        {
            // The record is checked before any column is read.
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            string name = DbDataHandler.GetString(NameOrdinal, record);
            string description = DbDataHandler.GetString(DescriptionOrdinal, record);
            // Type is stored as Int16 and cast through Enum.ToObject, which does not check that
            // the number names a defined DataType member.
            var traitType = (DataType)Enum.ToObject(typeof(DataType), DbDataHandler.GetInt16(TypeOrdinal, record));
            int length = DbDataHandler.GetInt16(LengthOrdinal, record);
            int precision = DbDataHandler.GetInt16(PrecisionOrdinal, record);
            bool repetitive = DbDataHandler.GetBoolean(RepetitiveOrdinal, record);
            var dataSource = (TraitDataSource)Enum.ToObject(typeof(TraitDataSource), DbDataHandler.GetInt16(DataSourceOrdinal, record));
            string defaultValue = DbDataHandler.GetString(DefaultValueOrdinal, record);
            // These come back nullable; a null for Hidden or CollectPostPlot later becomes false.
            var hidden = DbDataHandler.TryGetBoolean(HiddenField, record);
            var collectPostPlot = DbDataHandler.TryGetBoolean(CollectPostPlotField, record);
            var displayName = DbDataHandler.TryGetString(DisplayNameField, record);

            // An empty or missing display name falls back to the key name, so a trait named
            // "Yield" with no DisplayName shows as "Yield".
            if (String.IsNullOrEmpty(displayName))
            {
                displayName = name;
            }

            // Stays null when the stored string is empty, or when a Float, DateTime or Int default
            // fails to parse.
            object scalarDefault = null;

            if (!String.IsNullOrEmpty(defaultValue))
            {
                switch (traitType)
                {
                    case DataType.Float:
                        float floatValue;

                        // Invariant culture means "3.5" parses to 3.5f whatever the device culture
                        // is; a string such as "abc" leaves the default null.
                        if (float.TryParse(defaultValue,
                                           global::System.Globalization.NumberStyles.Float,
                                           global::System.Globalization.CultureInfo.InvariantCulture,
                                           out floatValue))
                        {
                            scalarDefault = floatValue;
                        }

                        break;

                    case DataType.DateTime:
                        DateTime dateTimeValue;

                        if (DateTime.TryParse(defaultValue,
                                              global::System.Globalization.CultureInfo.InvariantCulture,
                                              global::System.Globalization.DateTimeStyles.None,
                                              out dateTimeValue))
                        {
                            // ToLocalTime treats a parsed value of Unspecified kind as UTC, so a
                            // stored time with no offset is shifted by the local UTC offset.
                            scalarDefault = dateTimeValue.ToLocalTime();
                        }

                        break;

                    case DataType.Int:
                        int intValue;

                        if (int.TryParse(defaultValue,
                                         global::System.Globalization.NumberStyles.Integer,
                                         global::System.Globalization.CultureInfo.InvariantCulture,
                                         out intValue))
                        {
                            scalarDefault = intValue;
                        }

                        break;

                    // Other trait types keep the raw stored string as their default.
                    default:
                        scalarDefault = defaultValue;
                        break;
                }
            }

            var trait = new Trait(name, displayName, traitType)
            {
                Description = description,
                DataSource = dataSource,
                DefaultValue = scalarDefault,
                Length = length,
                Precision = precision,
                Repetitive = repetitive
            };

            // Both flags are true only when the column exists and holds true; otherwise they are
            // false.
            trait.Hidden = hidden.HasValue && hidden.Value;
            trait.CollectPostPlot = collectPostPlot.HasValue && collectPostPlot.Value;

            // Each unit column is resolved on its own, so a row can mix known, unknown and absent
            // units.
            var rawUnit = GetUnit(record, RawUnitField);
            var metricUnit = GetUnit(record, MetricUnitField);
            var englishUnit = GetUnit(record, EnglishUnitField);

            trait.SetUnits(rawUnit, metricUnit, englishUnit);

            return trait;
        }

        /// <summary>
        /// Resolves a unit column in this order: a missing column or empty value gives Unit.None, a
        /// legacy numeric code is mapped to an OldUnit name, then the name is looked up in the Unit
        /// registry.
        /// </summary>
        private Unit GetUnit(IDataRecord record, string fieldName)
        {
            int fieldIndex;

            if (!record.TryGetOrdinal(fieldName, out fieldIndex))
            {
                return Unit.None;
            }

            var unitName = DbDataHandler.GetString(fieldIndex, record);

            if (String.IsNullOrEmpty(unitName))
            {
                return Unit.None;
            }

            // A leading digit marks a legacy numeric code; the whole string must parse as Int16,
            // so a value such as "3m" makes Convert.ToInt16 throw, and "3" becomes the name of
            // OldUnit value 3.
            if (Char.IsNumber(unitName[0]))
            {
                unitName = ((ELBELIA.Devices.DeviceProperties.OldUnit)Enum.ToObject(typeof(ELBELIA.Devices.DeviceProperties.OldUnit), Convert.ToInt16(unitName))).ToString();
            }

            // An unregistered name is first searched for and registered; if that fails, a trace
            // line is written and an Unknown unit that carries the name is returned, so the trait
            // still loads.
            if (!Unit.IsRegistered(unitName))
            {
                Unit unit;

                if (Unit.TryFindAndRegisterUnit(unitName, out unit))
                {
                    return unit;
                }
                global::System.Diagnostics.Trace.WriteLine(String.Format("Could not find unit {0}", unitName));
                return Unit.Unknown(unitName);
            }

            return Unit.GetRegistered(unitName);
        }

        /// <summary>
        /// Fills an <see cref="ISettableRecord"/> with information from a <see cref="Trait"/>.
        /// </summary>
        /// <param name="settableRecord">An <see cref="ISettableRecord"/> to fill in.</param>
        /// <param name="trait">The <see cref="Trait"/> containing the values to save.</param>
        /// <param name="newRecord">
        /// A value indicating whether or not the <paramref name="settableRecord" /> is new.
        /// </param>
        public void FillRecord(ISettableRecord settableRecord, Trait trait, bool newRecord)
        {
            // Validation happens before any column is written, so a rejected trait leaves the
            // record unchanged.
            if (settableRecord == null)
            {
                throw new ArgumentNullException("settableRecord");
            }

            if (trait == null)
            {
                throw new ArgumentNullException("trait");
            }

            if (String.IsNullOrEmpty(trait.Name))
            {
                throw new ArgumentException("The trait's name cannot be null.");
            }

            // Name and type are written only for new rows; an existing row keeps its key and type,
            // and only the remaining columns are updated.
            if (newRecord)
            {
                settableRecord.SetString(NameOrdinal, trait.Name);
                settableRecord.SetInt16(TypeOrdinal, (short)trait.DataType);
            }

            // Optional columns are written through TrySet by name.
            settableRecord.TrySetString(DisplayNameField, trait.DisplayName);
            settableRecord.SetString(DescriptionOrdinal, trait.Description);
            settableRecord.SetInt16(LengthOrdinal, (short)trait.Length);
            settableRecord.SetInt16(PrecisionOrdinal, (short)trait.Precision);
            settableRecord.SetBoolean(RepetitiveOrdinal, trait.Repetitive);
            settableRecord.SetInt16(DataSourceOrdinal, (short)trait.DataSource);
            // Writes the raw default string that ConvertRecord later parses again according to the
            // trait type.
            settableRecord.SetString(DefaultValueOrdinal, trait.GetRawDefaultValue());
            settableRecord.TrySetBoolean(HiddenField, trait.Hidden);
            settableRecord.TrySetBoolean(CollectPostPlotField, trait.CollectPostPlot);
            // A null unit is stored as an empty string, which GetUnit reads back as Unit.None.
            settableRecord.TrySetString(RawUnitField, trait.RawUnit == null ? String.Empty : trait.RawUnit.Name);
            settableRecord.TrySetString(MetricUnitField, trait.MetricUnit == null ? String.Empty : trait.MetricUnit.Name);
            settableRecord.TrySetString(EnglishUnitField, trait.EnglishUnit == null ? String.Empty : trait.EnglishUnit.Name);
        }

        /// <summary>
        /// Gets the data for the Name field.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The trait name stored in the record.</returns>
        public string GetTraitName(IDataRecord record)
        {
            // Reads only the Name column, without building a full Trait.
            return DbDataHandler.GetString(NameOrdinal, record);
        }

        /// <summary>
        /// Gets the data for the Type field.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The trait type stored in the record.</returns>
        public DataType GetTraitType(IDataRecord record)
        {
            // Uses the same Int16-to-enum cast as ConvertRecord, so an undefined number is
            // returned as a DataType value and raises no error.
            return (DataType)Enum.ToObject(typeof(DataType), DbDataHandler.GetInt16(TypeOrdinal, record));
        }

        #endregion Methods
    }
}
