/*
 * Maps rows of the CycleData table to and from typed values by fixed column ordinal, with one
 * value column per data kind: integer, double, date/time, or a Guid referring to string data. Each
 * Fill*Record pair works in two steps. The overload taking plot id, trait name, cycle and
 * repetition id writes those key columns through FillNewRecord, then calls the value-only
 * overload, which writes one value column. Every fill path ends in SetTimeStamp, which stamps the
 * current local time when the record has a TimeStamp column.
 */
using System;
using System.Data;
using System.Text;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class CycleDataTableMapper
    {
        public static readonly string PlotIdIndex = "IDX_CycleData_PlotId";

        public static readonly string TraitNameIndex = "IDX_CycleData_TraitName";

        /// <summary>
        /// Public date value for callers; nothing in this class reads it, and FillNewRecord writes
        /// whatever repetition id it is given.
        /// </summary>
        public static readonly DateTime NullRepetitiveId = new DateTime(1753, 1, 1);

        public static readonly string PrimaryKey = "PK_CycleData_Id";

        public static readonly string TableName = "CycleData";

        /// <summary>
        /// Column positions in the CycleData row; every read and write here uses these ordinals, so
        /// they must match the table's column order.
        /// </summary>
        private const int CycleOrdinal = 2;

        private const int DateDataOrdinal = 5;

        private const int DecimalDataOrdinal = 4;

        private const int NumericDataOrdinal = 3;

        private const int PlotIdOrdinal = 0;

        private const int RepIdOrdinal = 8;

        private const int StringDataIdOrdinal = 6;

        private const string TimeStampFieldName = "TimeStamp";

        private const int TraitNameOrdinal = 1;

        /// <summary>
        /// Writes only the date column, so it can also update an existing row. Rebuilding the value
        /// from its parts drops fractions of a second, e.g. 10:15:30.750 is stored as 10:15:30, and
        /// the result has Kind Unspecified.
        /// </summary>
        public void FillDateTimeRecord(ISettableRecord record, DateTime value)
        {
            DateTime dateTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);
            record.SetDateTime(DateDataOrdinal, dateTime);
            SetTimeStamp(record);
        }

        /// <summary>
        /// Writes the key columns first, then the date value. FillNewRecord throws before any
        /// column is written if record is null or traitName is null or empty.
        /// </summary>
        public void FillDateTimeRecord(ISettableRecord record, Guid plotId, string traitName, int cycle, DateTime repId, DateTime value)
        {
            FillNewRecord(record, plotId, traitName, cycle, repId);
            FillDateTimeRecord(record, value);
            SetTimeStamp(record);
        }

        public void FillDecimalRecord(ISettableRecord record, double value)
        {
            record.SetDouble(DecimalDataOrdinal, value);
            SetTimeStamp(record);
        }

        public void FillDecimalRecord(ISettableRecord record, Guid plotId, string traitName, int cycle, DateTime repId, double value)
        {
            FillNewRecord(record, plotId, traitName, cycle, repId);
            FillDecimalRecord(record, value);
            SetTimeStamp(record);
        }

        public void FillNumericRecord(ISettableRecord record, int value)
        {
            record.SetInt32(NumericDataOrdinal, value);
            SetTimeStamp(record);
        }

        public void FillNumericRecord(ISettableRecord record, Guid plotId, string traitName, int cycle, DateTime repId, int value)
        {
            FillNewRecord(record, plotId, traitName, cycle, repId);
            FillNumericRecord(record, value);
            SetTimeStamp(record);
        }

        /// <summary>
        /// A null id stores a database null in the string-data column instead of a Guid.
        /// </summary>
        public void FillStringRecord(ISettableRecord record, Guid? stringDataId)
        {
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

        public void FillStringRecord(ISettableRecord record, Guid plotId, string traitName, int cycle, DateTime repId, Guid? stringDataId)
        {
            FillNewRecord(record, plotId, traitName, cycle, repId);
            FillStringRecord(record, stringDataId);
            SetTimeStamp(record);
        }

        public int GetCycle(IDataRecord dataRecord)
        {
            return DbDataHandler.GetInt32(CycleOrdinal, dataRecord);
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
        /// A null PlotId column comes back as Guid.Empty rather than null, so callers cannot tell a
        /// missing id from an empty Guid.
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

        /// <summary>
        /// Looks the column up by name instead of a fixed ordinal and returns null when the record
        /// has no TimeStamp column, so it also works on result sets that omit it.
        /// </summary>
        public DateTime? GetTimeStamp(IDataRecord record)
        {
            int ordinal;
            DateTime? timeStamp;
            if (record.TryGetOrdinal("TimeStamp", out ordinal))
            {
                timeStamp = DbDataHandler.GetDateTime(ordinal, record);
            }
            else
            {
                timeStamp = null;
            }
            return timeStamp;
        }

        public string GetTraitName(IDataRecord record)
        {
            return DbDataHandler.GetString(TraitNameOrdinal, record);
        }

        /// <summary>
        /// Does nothing when the record has no TimeStamp column. Otherwise it stores local now
        /// truncated to whole seconds, the same truncation FillDateTimeRecord applies.
        /// </summary>
        private static void SetTimeStamp(ISettableRecord record)
        {
            int ordinal;
            if (record.TryGetOrdinal("TimeStamp", out ordinal))
            {
                DateTime now = DateTime.Now;
                DateTime dateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                record.SetDateTime(ordinal, dateTime);
            }
        }

        /// <summary>
        /// Writes the four key columns: plot id, trait name, cycle and repetition id. Value columns
        /// are left to the caller. Both checks run before any write, and an empty trait name also
        /// raises ArgumentNullException.
        /// </summary>
        private void FillNewRecord(ISettableRecord settableRecord, Guid plotId, string traitName, int cycle, DateTime repetitiveId)
        {
            if (settableRecord == null)
            {
                throw new ArgumentNullException("settableRecord");
            }
            if (string.IsNullOrEmpty(traitName))
            {
                throw new ArgumentNullException("traitName");
            }
            settableRecord.SetGuid(PlotIdOrdinal, plotId);
            settableRecord.SetString(TraitNameOrdinal, traitName);
            settableRecord.SetInt32(CycleOrdinal, cycle);
            settableRecord.SetDateTime(RepIdOrdinal, repetitiveId);
        }
    }
}
