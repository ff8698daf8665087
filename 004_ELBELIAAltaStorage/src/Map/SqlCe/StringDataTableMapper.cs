using System;
using System.Data;

using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Provides mapping of StringData table.
    /// </summary>
    public class StringDataTableMapper
    {
        #region Fields

        /// <summary>The name of the StringData primary key.</summary>
        public static readonly string PrimaryKey = "PK_StringData_Id";

        /// <summary>The name of the stirng data table.</summary>
        public static readonly string TableName = "StringData";

        /// <summary>
        /// These ordinals must match the StringData column order: Id, Data, NextId.
        /// </summary>
        private const int DataOrdinal = 1;
        private const int IdOrdinal = 0;
        private const int NextIdOrdinal = 2;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Gets extended string data from a record in the StringData table.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> containing the data.</param>
        /// <returns>The value of the DATA field in the record.</returns>
        public string GetStringData(IDataRecord record)
        {
            // A long text value is stored as a chain of StringData records. This returns only the
            // piece held in this record.
            return DbDataHandler.GetString(DataOrdinal, record);
        }

        /// <summary>
        /// Loads record information into the <see cref="ISettableRecord"/>.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> to load.</param>
        /// <param name="value">The value to use for the DATA field.</param>
        /// <param name="nextId">The id of the next data record.</param>
        public void FillRecord(ISettableRecord record, string value, Guid? nextId)
        {
            record.SetString(DataOrdinal, value);

            // A null NextId marks the last record in the chain. The method returns early so that
            // no Guid is written.
            if (!nextId.HasValue)
            {
                record.SetValue(NextIdOrdinal, null);
                return;
            }

            record.SetGuid(NextIdOrdinal, nextId.Value);
        }

        /// <summary>
        /// Loads record information into the <see cref="ISettableRecord"/>.
        /// </summary>
        /// <param name="record">The <see cref="ISettableRecord"/> to load.</param>
        /// <param name="id">The value to use for the ID field.</param>
        /// <param name="value">The value to use for the DATA field.</param>
        /// <param name="nextId">The id of the next data entry, or null.</param>
        public void FillRecord(ISettableRecord record, Guid id, string value, Guid? nextId)
        {
            // The Id is set only when the record is new. The shorter overload leaves an existing
            // Id alone, for updates.
            record.SetGuid(IdOrdinal, id);

            FillRecord(record, value, nextId);
        }

        /// <summary>
        /// Gets the Id of the next data entry in the string chain.
        /// </summary>
        /// <param name="record">The <see cref="IDataRecord"/> to get the data from.</param>
        /// <returns>The Id of the next string, or null.</returns>
        public Guid? GetNextId(IDataReader record)
        {
            // A null result means this record ends the chain. A caller follows NextId until it
            // gets null.
            return DbDataHandler.GetNullableGuid(NextIdOrdinal, record);
        }

        #endregion Methods
    }
}
