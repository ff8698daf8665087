/*
 * Converts between Identifier objects and rows of the Identifier table, which is keyed by name.
 * The data type is stored as a 16-bit integer and read back through Enum.ToObject.
 */
using ELBELIA.Alta.Map;
using JS.Common.Data;
using JS.Common.Data.SqlCe;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class IdentifierTableMapper
    {
        public static readonly string PrimaryKey = "PK_Identifier_Name";

        public static readonly string TableName = "Identifier";

        private const int DisplayNameOrdinal = 1;

        private const int NameOrdinal = 0;

        private const int SortOrderOrdinal = 3;

        private const int TypeOrdinal = 2;

        /// <summary>
        /// Enum.ToObject does not check that the stored number is a defined DataType member, so an
        /// unknown value yields an undefined enum value instead of an exception.
        /// </summary>
        public Identifier ConvertRecord(IDataRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            string name = DbDataHandler.GetString(NameOrdinal, record);
            string displayName = DbDataHandler.GetString(DisplayNameOrdinal, record);
            DataType dataType = (DataType)Enum.ToObject(typeof(DataType), DbDataHandler.GetInt16(TypeOrdinal, record));
            int sortOrder = DbDataHandler.GetInt32(SortOrderOrdinal, record);
            Identifier identifier = new Identifier(name, dataType)
            {
                DisplayName = displayName,
                SortOrder = sortOrder
            };
            return identifier;
        }

        /// <summary>
        /// A new row gets all four columns. With newRecord false, only the type and sort order are
        /// written, so the name (the key) and the display name already in the row stay as they are.
        /// A null or empty name throws ArgumentException rather than ArgumentNullException.
        /// </summary>
        public void FillRecord(ISettableRecord settableRecord, Identifier identifier, bool newRecord)
        {
            if (settableRecord == null)
            {
                throw new ArgumentNullException("settableRecord");
            }
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            if (string.IsNullOrEmpty(identifier.Name))
            {
                throw new ArgumentException("The identifier's name cannot be null.");
            }
            if (newRecord)
            {
                settableRecord.SetString(NameOrdinal, identifier.Name);
                settableRecord.SetString(DisplayNameOrdinal, identifier.DisplayName);
            }
            settableRecord.SetInt16(TypeOrdinal, (short)identifier.DataType);
            settableRecord.SetInt32(SortOrderOrdinal, identifier.SortOrder);
        }

        public string GetIdentifierName(IDataRecord record)
        {
            return DbDataHandler.GetString(NameOrdinal, record);
        }

        /// <summary>
        /// Reads only the type column, decoding it the same way ConvertRecord does.
        /// </summary>
        public DataType GetIdentifierType(IDataRecord record)
        {
            return (DataType)Enum.ToObject(typeof(DataType), DbDataHandler.GetInt16(TypeOrdinal, record));
        }
    }
}
