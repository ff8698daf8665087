/*
 * Names a sheet and forwards Cells and Row to a backing IWorksheet. That backing sheet is an
 * EPPlus wrapper, a caller-supplied implementation, or DefaultWorksheet, an in-memory sheet that
 * needs no workbook.
 */
using ELBELIA.Alta.Map.Excel;
using OfficeOpenXml;

namespace ELBELIA.Alta.Map.Excel
{
    public class Worksheet : IWorksheet
    {
        private readonly string _name;
        private readonly IWorksheet _worksheet;

        public Worksheet(ExcelWorksheet worksheet)
        {
            // A null worksheet gives a null name instead of throwing here, and it is still handed
            // to the wrapper.
            this._name = worksheet?.Name;
            this._worksheet = new ExcelWorksheetWrapper(worksheet);
        }

        public Worksheet(string name, IWorksheet worksheet)
        {
            this._name = name;
            this._worksheet = worksheet;
        }

        public Worksheet(string sheetname)
        {
            this._name = sheetname;
            this._worksheet = new DefaultWorksheet(sheetname);
        }

        /// <summary>
        /// The name comes from the constructor argument, not from the backing sheet.
        /// </summary>
        public string Name => _name;

        public ICellRange Cells => _worksheet.Cells;


        public IWorksheetRow Row(int row)
        {
            return _worksheet.Row(row);
        }

        public class DefaultWorksheet : IWorksheet
        {
            private readonly string _sheetName;

            public DefaultWorksheet(string sheetname)
            {
                this._sheetName = sheetname;
                // The in-memory cells start from the default address.
                Cells = new CellRangeCache(default(WorksheetAddress));
            }

            public ICellRange Cells { get; private set; }

            public IWorksheetRow Row(int row)
            {
                // Each call makes a new row object, so a Height set on one is not seen by a later
                // Row call for the same row.
                return new WorksheetRow(row);
            }

            public string Name => _sheetName;

            public class WorksheetRow : IWorksheetRow
            {
                private readonly int _row;

                public WorksheetRow(int row)
                {
                    this._row = row;
                }

                public int Row => _row;

                public double Height { get; set; }
            }
        }
    }
}
