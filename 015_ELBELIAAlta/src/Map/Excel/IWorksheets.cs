/*
 * Contracts for exporting maps to Excel: an exporter for heat and yield maps, and a thin worksheet
 * and cell-range model that it writes through. Cell ranges are addressed by text, by one cell or
 * by a rectangle, and their setters return a range so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ELBELIA.Alta.Map.Excel
{
    public interface IExcelMapExporter
    {
        MapInfo MapInfo { get; }
        SubMapInfo SubMapInfo { get; }
        event EventHandler<System.ComponentModel.ProgressChangedEventArgs> ProgressChanged;
        void ExportHeatMap(string filename, Trait trait, double min, double max, Devices.DeviceProperties.DevicePropertyUnits units, DateTime? repId = null);
        void ExportHeatMap(string filename, Trait trait, double min, double max, Devices.DeviceProperties.DevicePropertyUnits units, DateTime? repId, System.Threading.CancellationToken token);
        /// <summary>
        /// The worksheet forms write into a sheet the caller supplies and return the heat map data;
        /// the file forms return nothing. Each comes with and without a cancellation token.
        /// </summary>
        ExcelMapExporter.HeatMapData ExportHeatMap(IWorksheet worksheet, Trait trait, double minRaw, double maxRaw, Devices.DeviceProperties.DevicePropertyUnits units, DateTime? repId = null);
        ExcelMapExporter.HeatMapData ExportHeatMap(IWorksheet worksheet, Trait trait, double minRaw, double maxRaw, Devices.DeviceProperties.DevicePropertyUnits units, DateTime? repId, System.Threading.CancellationToken token);
        void ExportYieldMap(string filename, YieldSettings settings, System.Threading.CancellationToken token);
        void ExportYieldMap(string filename, YieldSettings settings);
        void ExportYieldMap(IWorksheet worksheet, YieldSettings settings);
        void ExportYieldMap(IWorksheet worksheet, YieldSettings settings, System.Threading.CancellationToken token);
    }

    public interface IWorksheet
    {
        ICellRange Cells { get; }
        IWorksheetRow Row(int row);
        string Name { get; }
    }

    public interface ICellRange : IEnumerable<ICellRange>
    {
        ICellRange this[string address] { get; }
        ICellRange this[int row, int col] { get; }
        ICellRange this[int fromRow, int fromCol, int toRow, int toCol] { get; }
        WorksheetAddress Range { get; }
        /// <summary>
        /// Returns an ICellRange so calls chain, as in SetValue(x).SetBackground(c); the font size,
        /// bold and underline arguments are optional.
        /// </summary>
        ICellRange SetValue(object value, float? fontSize = null, bool? bold = null, bool? underline = null);
        ICellRange SetFontColor(Color color);
        ICellRange SetBackground(Color color);
        ICellRange SetAlignment(ContentAlignment alignment);
        object Value { get; set; }
        float? FontSize { get; set; }
        bool? Bold { get; set; }
        bool? Underline { get; set; }
        Color? FontColor { get; set; }
        Color? Background { get; set; }
        ContentAlignment Alignment { get; set; }
    }

    public interface IWorksheetRow
    {
        double Height { get; set; }
    }
}
