using System;
using System.Data;

using ELBELIA.Alta.Map;

using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Maps <see cref="SubMapInfo"/> objects.
    /// </summary>
    public class SubMapInfoTableMapper
    {
        #region Fields

        /// <summary>The name of the primary key on the table.</summary>
        public static readonly string PrimaryKey = "PK_SubMapInfo_Name";

        /// <summary>The name of the table.</summary>
        public static readonly string TableName = "SubMapInfo";

        /// <summary>
        /// These ordinals must match the SubMapInfo column order. Name is the primary key.
        /// </summary>
        private const int NameOrdinal = 0;
        private const int TypeOrdinal = 1;
        private const int StartRangeOrdinal = 2;
        private const int StartRowOrdinal = 3;
        private const int EndRangeOrdinal = 4;
        private const int EndRowOrdinal = 5;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Converts a record from the SubMapInfo table into a <see cref="SubMapInfo"/> object.
        /// </summary>
        /// <param name="record">An <see cref="IDataRecord"/> containing the record data.</param>
        /// <returns>A new <see cref="SubMapInfo"/> containing the information from the record.</returns>
        public SubMapInfo ConvertRecord(IDataRecord record)
        {
            string name = DbDataHandler.GetString(NameOrdinal, record);
            // The type is stored as Int16 and cast back without checking it. An unknown number
            // still gives a SubMapType value.
            var type = (SubMapType)Enum.ToObject(typeof(SubMapType), DbDataHandler.GetInt16(TypeOrdinal, record));
            int startRange = DbDataHandler.GetInt32(StartRangeOrdinal, record);
            int startRow = DbDataHandler.GetInt32(StartRowOrdinal, record);
            int endRange = DbDataHandler.GetInt32(EndRangeOrdinal, record);
            int endRow = DbDataHandler.GetInt32(EndRowOrdinal, record);

            return new SubMapInfo(name,
                                  type,
                                  new PlotPosition(startRange, startRow),
                                  new PlotPosition(endRange, endRow));
        }

        /// <summary>
        /// Fills a record in the SubMapInfo table with map information.
        /// </summary>
        /// <param name="record">An <see cref="ISettableRecord"/> to fill on.</param>
        /// <param name="subMapInfo">A record from the table to fill.</param>
        public void FillRecord(ISettableRecord record, SubMapInfo subMapInfo)
        {
            // Everything is checked before any field is written, so a bad SubMapInfo leaves the
            // record unchanged.
            if (subMapInfo == null)
            {
                throw new ArgumentNullException("subMapInfo");
            }

            // The name is the primary key, so it may be neither null nor empty.
            if (String.IsNullOrEmpty(subMapInfo.Name))
            {
                throw new ArgumentException("The sub map info's name cannot be null.");
            }

            if (subMapInfo.StartPlotPosition == null)
            {
                throw new ArgumentException("The sub map info's start plot position cannot be null.");
            }

            if (subMapInfo.EndPlotPosition == null)
            {
                throw new ArgumentException("The sub map info's end plot position cannot be null.");
            }

            record.SetString(NameOrdinal, subMapInfo.Name);
            // The short cast has to match the Int16 read in ConvertRecord.
            record.SetInt16(TypeOrdinal, (short)subMapInfo.SubMapType);
            record.SetInt32(StartRangeOrdinal, subMapInfo.StartPlotPosition.Range);
            record.SetInt32(StartRowOrdinal, subMapInfo.StartPlotPosition.Row);
            record.SetInt32(EndRangeOrdinal, subMapInfo.EndPlotPosition.Range);
            record.SetInt32(EndRowOrdinal, subMapInfo.EndPlotPosition.Row);
        }

        #endregion Methods
    }
}
