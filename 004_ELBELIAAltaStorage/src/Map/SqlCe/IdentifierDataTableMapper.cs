/*
 * Maps rows of the IdentifierData table, which holds one value per plot and identifier name, in
 * the same two-step way as the cycle mapper but without cycle, repetition id or timestamp columns.
 * The overloads taking a plot id and name call FillNewRecord for the key columns, then the
 * value-only overload for the single value column. The value-only overloads can update an existing
 * row on their own. Getters read single columns by ordinal through DbDataHandler.
 */
using ELBELIA.Alta.Map;
using JS.Common.Data;
using JS.Common.Data.SqlCe;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class IdentifierDataTableMapper
    {
        public static readonly string PlotIdIndex = "IDX_IdentifierData_PlotId";

        public static readonly string PrimaryKey = "PK_IdentifierData_Id";

        public static readonly string TableName = "IdentifierData";

        /// <summary>
        /// Column positions of the IdentifierData row; every access uses them, so they must match
        /// the table's column order.
        /// </summary>
        private const int DateDataOrdinal = 4;

        private const int DecimalDataOrdinal = 3;

        private const int NumericDataOrdinal = 2;

        private const int PlotIdOrdinal = 0;

        private const int StringDataIdOrdinal = 5;

        private const int IdentifierNameOrdinal = 1;

        /// <summary>
        /// Drops fractions of a second by rebuilding the value from its parts, e.g. 08:00:05.999 is
        /// stored as 08:00:05. No timestamp column is touched.
        /// </summary>
        public void FillDateTimeRecord(ISettableRecord record, DateTime value)
        {
            DateTime dateTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
            record.SetDateTime(DateDataOrdinal, dateTime);
        }

        /// <summary>
        /// The traitName argument is passed on as the identifier name and must be non-empty.
        /// </summary>
        public void FillDateTimeRecord(ISettableRecord record, Guid plotId, string traitName, DateTime value)
        {
            FillNewRecord(record, plotId, traitName);
            FillDateTimeRecord(record, value);
        }

        public void FillDecimalRecord(ISettableRecord record, double value)
        {
            record.SetDouble(DecimalDataOrdinal, value);
        }

        public void FillDecimalRecord(ISettableRecord record, Guid plotId, string traitName, double value)
        {
            FillNewRecord(record, plotId, traitName);
            FillDecimalRecord(record, value);
        }

        public void FillNumericRecord(ISettableRecord record, int value)
        {
            record.SetInt32(NumericDataOrdinal, value);
        }

        public void FillNumericRecord(ISettableRecord record, Guid plotId, string traitName, int value)
        {
            FillNewRecord(record, plotId, traitName);
            FillNumericRecord(record, value);
        }

        /// <summary>
        /// A null id writes a database null to the string-data column, and the early return skips
        /// the Guid write.
        /// </summary>
        public void FillStringRecord(ISettableRecord record, Guid? stringDataId)
        {
            if (!stringDataId.HasValue)
            {
                record.SetValue(StringDataIdOrdinal, null);
                return;
            }
            record.SetGuid(StringDataIdOrdinal, stringDataId.Value);
        }

        public void FillStringRecord(ISettableRecord record, Guid plotId, string traitName, Guid? stringDataId)
        {
            FillNewRecord(record, plotId, traitName);
            FillStringRecord(record, stringDataId);
        }

        public DateTime GetDateData(IDataRecord record)
        {
            return DbDataHandler.GetDateTime(DateDataOrdinal, record);
        }

        public double GetDecimalData(IDataRecord record)
        {
            return DbDataHandler.GetDouble(DecimalDataOrdinal, record);
        }

        public int GetNumericData(IDataRecord record)
        {
            return DbDataHandler.GetInt32(NumericDataOrdinal, record);
        }

        /// <summary>
        /// Returns Guid.Empty, not null, when the PlotId column holds null.
        /// </summary>
        public Guid GetPlotId(IDataRecord record)
        {
            Guid? plotId = DbDataHandler.GetNullableGuid(PlotIdOrdinal, record);
            if (plotId.HasValue)
            {
                return plotId.Value;
            }
            return Guid.Empty;
        }

        public Guid? GetStringDataId(IDataRecord record)
        {
            return DbDataHandler.GetNullableGuid(StringDataIdOrdinal, record);
        }

        public string GetIdentifierName(IDataRecord record)
        {
            return DbDataHandler.GetString(IdentifierNameOrdinal, record);
        }

        /// <summary>
        /// Rejects a null record, or a null or empty name, with ArgumentNullException before
        /// writing anything. It then sets only the plot id and name columns.
        /// </summary>
        private void FillNewRecord(ISettableRecord settableRecord, Guid plotId, string identifierName)
        {
            if (settableRecord == null)
            {
                throw new ArgumentNullException("settableRecord");
            }
            if (string.IsNullOrEmpty(identifierName))
            {
                throw new ArgumentNullException("identifierName");
            }
            settableRecord.SetGuid(PlotIdOrdinal, plotId);
            settableRecord.SetString(IdentifierNameOrdinal, identifierName);
        }
    }
}
