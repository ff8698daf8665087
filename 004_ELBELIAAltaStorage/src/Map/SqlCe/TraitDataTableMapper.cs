using System;
using System.Data;
using ELBELIA.Alta.Map;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Provides mapping of the TraitData table.
    /// </summary>
    public class TraitDataTableMapper
    {
        #region Fields

        /// <summary>The name of the TraitData exported index.</summary>
        public static readonly string ExportedIndex = "IDX_TraitData_Exported";

        /// <summary>The name of the TraitData exported plot id index.</summary>
        public static readonly string ExportedPlotIndex = "IDX_TraitData_ExportedPlot";

        /// <summary>
        /// 1/1/1753, the value that we use when no date has been recorded.
        /// </summary>
        public static readonly DateTime NullRepetitiveId = new DateTime(1753, 1, 1);

        /// <summary>The name of the TraitData PlotId index.</summary>
        public static readonly string PlotIdIndex = "IDX_TraitData_PlotId";

        /// <summary>The name of the TraitData primary key.</summary>
        public static readonly string PrimaryKey = "PK_TraitData_Id";

        /// <summary>The name of the TraitData table.</summary>
        public static readonly string TableName = "TraitData";

        /// <summary>The name of the TraitData TraitName index.</summary>
        public static readonly string TraitNameIndex = "IDX_TraitData_TraitName";
        /// <summary>
        /// These ordinals must match the TraitData column order. Each data type has its own column,
        /// and only the column for the trait's type is filled.
        /// </summary>
        private const int DateDataOrdinal = 6;
        private const int DecimalDataOrdinal = 5;
        private const int ExportedOrdinal = 3;
        private const int NumericDataOrdinal = 4;
        private const int PlotIdOrdinal = 0;
        private const int RepetitiveIdOrdinal = 2;
        private const int StringDataIdOrdinal = 7;
        /// <summary>
        /// TimeStamp is looked up by name, not by ordinal, because some map files may not have this
        /// column.
        /// </summary>
        private const string TimeStampFieldName = "TimeStamp";
        private const int TraitNameOrdinal = 1;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Fill a record with date/time information.
        /// </summary>
        /// <param name="record">A <see cref="ISettableRecord"/> to fill in.</param>
        /// <param name="value">The value to write.</param>
        public void FillDateTimeRecord(ISettableRecord record, DateTime value)
        {
            // The value is rebuilt to whole seconds, dropping milliseconds and ticks. The new
            // DateTime has Kind Unspecified. For example, 10:15:30.750 is stored as 10:15:30.
            var fixedType = new DateTime(value.Year,
                                         value.Month,
                                         value.Day,
                                         value.Hour,
                                         value.Minute,
                                         value.Second);

            record.SetDateTime(DateDataOrdinal, fixedType);
            // Each single-value fill stamps the record, so an update to an existing record
            // refreshes TimeStamp without a call to FillNewRecord.
            SetTimeStamp(record);
        }

        /// <summary>
        /// Fills a new <see cref="DateTime"/> record.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> containing the new record.</param>
        /// <param name="plotId">The id of the plot being filled in.</param>
        /// <param name="traitName">The name of the <see cref="Trait"/> being filled in.</param>
        /// <param name="value">The <see cref="DateTime"/> value to store in the record.</param>
        /// <param name="repetitiveId">The repetitive id of the record being filled.</param>
        public void FillDateTimeRecord(ISettableRecord record,
                                       Guid plotId,
                                       string traitName,
                                       DateTime value,
                                       DateTime repetitiveId)
        {
            // The key fields go in first, then the value. The inner fill already stamps the
            // record, so the second stamp only moves the time forward.
            FillNewRecord(record, plotId, traitName, repetitiveId);
            FillDateTimeRecord(record, value);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Fills a new <see cref="Double"/> record.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> containing the new record.</param>
        /// <param name="value">The <see cref="Double"/> value to store in the record.</param>
        public void FillDecimalRecord(ISettableRecord record, double value)
        {
            // No NaN or range check is made here. The double is written exactly as given.
            record.SetDouble(DecimalDataOrdinal, value);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Fills a new <see cref="Double"/> record.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> containing the new record.</param>
        /// <param name="plotId">The id of the plot being filled in.</param>
        /// <param name="traitName">The name of the <see cref="Trait"/> being filled in.</param>
        /// <param name="value">The <see cref="Double"/> value to store in the record.</param>
        /// <param name="repetitiveId">The repetitive id of the record being filled.</param>
        public void FillDecimalRecord(ISettableRecord record,
                                      Guid plotId,
                                      string traitName,
                                      double value,
                                      DateTime repetitiveId)
        {
            FillNewRecord(record, plotId, traitName, repetitiveId);
            FillDecimalRecord(record, value);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Fill a record with numeric information.
        /// </summary>
        /// <param name="record">A <see cref="ISettableRecord"/> to fill in.</param>
        /// <param name="value">The value to write.</param>
        public void FillNumericRecord(ISettableRecord record, int value)
        {
            record.SetInt32(NumericDataOrdinal, value);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Fills a new <see cref="Int32"/> record.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> containing the new record.</param>
        /// <param name="plotId">The id of the plot being filled in.</param>
        /// <param name="traitName">The name of the <see cref="Trait"/> being filled in.</param>
        /// <param name="value">The <see cref="Int32"/> value to store in the record.</param>
        /// <param name="repetitiveId">The repetitive id of the record being filled.</param>
        public void FillNumericRecord(ISettableRecord record,
                                      Guid plotId,
                                      string traitName,
                                      int value,
                                      DateTime repetitiveId)
        {
            FillNewRecord(record, plotId, traitName, repetitiveId);
            FillNumericRecord(record, value);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Fills in string data for a string field.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> being filled out.</param>
        /// <param name="stringDataId">The id of the first <see cref="string"/> in the chain.</param>
        public void FillStringRecord(ISettableRecord record, Guid? stringDataId)
        {
            // A null id leaves the field with no text chain. Otherwise it points to the head of
            // the StringData chain.
            if (!stringDataId.HasValue)
            {
                record.SetValue(StringDataIdOrdinal, null);
            }
            else
            {
                record.SetGuid(StringDataIdOrdinal, stringDataId.Value);
            }

            SetTimeStamp(record);
        }

        /// <summary>
        /// Fills a new record that belongs to a string field.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> being updated.</param>
        /// <param name="plotId">The id of the plot being filled in.</param>
        /// <param name="traitName">The name of the <see cref="Trait"/> being filled in.</param>
        /// <param name="stringDataId">The id of the first <see cref="string"/> in the chain.</param>
        /// <param name="repetitiveId">The repetitive id of the record being filled.</param>
        public void FillStringRecord(ISettableRecord record,
                                     Guid plotId,
                                     string traitName,
                                     Guid? stringDataId,
                                     DateTime repetitiveId)
        {
            FillNewRecord(record, plotId, traitName, repetitiveId);
            FillStringRecord(record, stringDataId);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Gets the data for a <see cref="DateTime"/> field.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The value for a date trait, or <see cref="DateTime.MinValue"/> if no value is stored.</returns>
        public DateTime GetDateData(IDataRecord record)
        {
            // The value for no stored data, as given in the documentation comment, comes from
            // DbDataHandler, not from this code.
            return DbDataHandler.GetDateTime(DateDataOrdinal, record);
        }

        /// <summary>
        /// Gets the data for a Decimal field.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The value for a decimal trait, or <see cref="double.NaN"/> if no value is stored.</returns>
        public double GetDecimalData(IDataRecord record)
        {
            return DbDataHandler.GetDouble(DecimalDataOrdinal, record);
        }

        /// <summary>
        /// Gets the data for an <see cref="int"/> field.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The value for a numeric trait, or <see cref="int.MinValue"/> if no value is stored.</returns>
        public int GetNumericData(IDataRecord record)
        {
            return DbDataHandler.GetInt32(NumericDataOrdinal, record);
        }

        /// <summary>
        /// Gets the plot id from a TraitData record.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the plot id from.</param>
        /// <returns>The plot id associated with the record.</returns>
        public Guid GetPlotId(IDataRecord record)
        {
            // A null PlotId is returned as Guid.Empty, so callers cannot tell a missing plot from
            // an empty Guid.
            var id = DbDataHandler.GetNullableGuid(PlotIdOrdinal, record);

            if (id.HasValue)
            {
                return id.Value;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Gets the repetitive id from from a TraitData record.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the plot id from.</param>
        /// <returns>The repetitive id associated with the record.</returns>
        public DateTime? GetRepetitiveId(IDataRecord record)
        {
            // The return type is nullable, but GetDateTime returns a non-nullable DateTime, so
            // this never yields null. A non-repetitive record comes back as NullRepetitiveId.
            var id = DbDataHandler.GetDateTime(RepetitiveIdOrdinal, record);

            return id;
        }

        /// <summary>
        /// Gets the id of the first string record in the data.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get tne data from.</param>
        /// <returns>The id of the first string record in the data.</returns>
        public Guid? GetStringDataId(IDataRecord record)
        {
            return DbDataHandler.GetNullableGuid(StringDataIdOrdinal, record);
        }

        /// <summary>
        /// Extracts the TimeStamp associated with a record.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> containing the record data.</param>
        /// <returns>The TimeStamp associated with the data, or null.</returns>
        public DateTime? GetTimeStamp(IDataRecord record)
        {
            int timeStampOrdinal;

            // Files without a TimeStamp column return null instead of throwing.
            if (record.TryGetOrdinal(TimeStampFieldName, out timeStampOrdinal))
            {
                return DbDataHandler.GetDateTime(timeStampOrdinal, record);
            }

            return null;
        }

        /// <summary>
        /// Gets the data for the TraitName field.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The trait name for the record.</returns>
        public string GetTraitName(IDataRecord record)
        {
            return DbDataHandler.GetString(TraitNameOrdinal, record);
        }

        /// <summary>
        /// Fills in a TraitData record with new trait data.
        /// </summary>
        /// <param name="settableRecord">A <see cref="ISettableRecord"/> to update.</param>
        /// <param name="plotId">The Id of the plot the data belongs to.</param>
        /// <param name="traitName">The name of the trait the data belongs to.</param>
        /// <param name="repetitiveId">
        /// The record's RepetitiveId, or null if the Trait is not a Repetitive trait.
        /// </param>
        private void FillNewRecord(ISettableRecord settableRecord,
                                   Guid plotId,
                                   string traitName,
                                   DateTime? repetitiveId)
        {
            if (settableRecord == null)
            {
                throw new ArgumentNullException("settableRecord");
            }

            // An empty name is rejected as well as null, even though the exception is
            // ArgumentNullException.
            if (String.IsNullOrEmpty(traitName))
            {
                throw new ArgumentNullException("traitName");
            }

            settableRecord.SetGuid(PlotIdOrdinal, plotId);
            settableRecord.SetString(TraitNameOrdinal, traitName);

            // A non-repetitive trait is stored with the fixed date 1753-01-01 instead of NULL,
            // because RepetitiveId is part of the key lookups. Readers must compare against
            // NullRepetitiveId.
            if (!repetitiveId.HasValue)
            {
                settableRecord.SetValue(RepetitiveIdOrdinal, NullRepetitiveId);
            }
            else
            {
                settableRecord.SetDateTime(RepetitiveIdOrdinal, repetitiveId.Value);
            }
        }

        /// <summary>Determines whether or not this record has been exported.</summary>
        /// <param name="record">The record to process.</param>
        /// <returns>
        /// True if <paramref name="record" /> has been exported, false otherwise.
        /// </returns>
        public bool IsExported(IDataRecord record)
        {
            return DbDataHandler.GetBoolean(ExportedOrdinal, record);
        }

        /// <summary>Changes the exported state of the record to exported.</summary>
        /// <param name="settableRecord">The record to alter.</param>
        public void MarkAsExported(ISettableRecord settableRecord)
        {
            settableRecord.SetBoolean(ExportedOrdinal, true);
        }

        private static void SetTimeStamp(ISettableRecord record)
        {
            int timeStampOrdinal;

            if (record.TryGetOrdinal(TimeStampFieldName, out timeStampOrdinal))
            {
                // This uses local time, truncated to whole seconds like the stored values.
                var now = DateTime.Now;

                var fixedType = new DateTime(now.Year,
                                             now.Month,
                                             now.Day,
                                             now.Hour,
                                             now.Minute,
                                             now.Second);
                record.SetDateTime(timeStampOrdinal, fixedType);
            }
        }

        #endregion Methods
    }
}
