using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;
using OfficeOpenXml;
using Color = System.Windows.Media.Color;
using MediaColor = System.Windows.Media.Color;

namespace ELBELIA.Alta.Map.Excel
{
    /// <summary>
    /// Implements <see cref="IExcelMapExporter"/>
    /// </summary>
    public class ExcelMapExporter : IExcelMapExporter
    {
        #region Private Members

        /// <summary>
        /// A <see cref="bool"/> indicating whether or not interpolated colors should be used in the export excel map
        /// </summary>
        private readonly bool _interpolate;

        /// <summary>
        /// The numeric formatter for calculating significant figures
        /// </summary>
        private readonly SigFigFormatter _sigFigFormatter;

        /// <summary>
        /// The storage class
        /// </summary>
        private readonly IMapStorage _storage;

        /// <summary>
        /// The sub mapname being exported
        /// </summary>
        private readonly string _subMapName;

        /// <summary>
        /// The <see cref="Units"/> enumeration indicating the english or metric units
        /// </summary>
        private readonly Units _units;

        /// <summary>
        /// The <see cref="MapInfo"/> being exported
        /// </summary>
        private MapInfo _mapInfo;

        /// <summary>
        /// The <see cref="SubMapInfo"/> being exported
        /// </summary>
        private SubMapInfo _subMapInfo;

        #endregion //Private Members

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="ExcelMapExporter"/>
        /// </summary>
        /// <param name="storage">The storage class holding the map being exported</param>
        /// <param name="units">The <see cref="Units"/> in which values are exported</param>
        /// <param name="submapName">The name of the sub map being exported or null to export the whole map</param>
        /// <param name="interpolateColors">true to use interpolated colors in the exported map</param>
        public ExcelMapExporter(IMapStorage storage, Units units, string submapName = null, bool interpolateColors = false)
        {
            _storage = storage;
            _subMapName = submapName;
            _units = units;
            _sigFigFormatter = new SigFigFormatter(_units);
            _interpolate = interpolateColors;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets the <see cref="MapInfo"/> for this export
        /// </summary>
        public MapInfo MapInfo => _mapInfo ?? (_mapInfo = _storage.GetMapInfo());

        /// <summary>
        /// Gets the <see cref="SubMapInfo"/> for this export or null if a submap name wasn't provided to the constructor
        /// </summary>
        public SubMapInfo SubMapInfo
        {
            get
            {
                // The sub map is loaded once and cached. With no name, null is returned every time
                // without querying storage.
                if (_subMapInfo != null) return _subMapInfo;

                if (string.IsNullOrEmpty(_subMapName)) return null;

                _subMapInfo = _storage.GetSubMapInfo(_subMapName);

                return _subMapInfo;
            }
        }

        #endregion //Properties

        #region Events

        /// <summary>
        /// Raised when the progress of an export changes
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        #endregion //Events

        #region Methods

        #region Interface Implementations

        /// <summary>
        /// Exports a heat map
        /// </summary>
        /// <param name="filename">The full absolute path and filename to where the excel document should be created / updated</param>
        /// <param name="trait">The <see cref="Trait"/> to export the heat map for</param>
        /// <param name="min">The lowest value in the heat map legend</param>
        /// <param name="max">The highest value in the heat map legend</param>
        /// <param name="units">The <see cref="DevicePropertyUnits"/> which define the unit of measurement of the <paramref name="min"/> and <paramref name="max"/> values</param>
        /// <param name="repId">The rep id of the map</param>
        public void ExportHeatMap(string filename, Trait trait, double min, double max, DevicePropertyUnits units, DateTime? repId = null)
        {
            // This overload cannot be cancelled and passes CancellationToken.None.
            ExportHeatMap(filename, trait, min, max, units, repId, CancellationToken.None);
        }

        /// <summary>
        /// Exports a heat map
        /// </summary>
        /// <param name="filename">The full absolute path and filename to where the excel document should be created / updated</param>
        /// <param name="trait">The <see cref="Trait"/> to export the heat map for</param>
        /// <param name="min">The lowest value in the heat map legend</param>
        /// <param name="max">The highest value in the heat map legend</param>
        /// <param name="units">The <see cref="DevicePropertyUnits"/> which define the unit of measurement of the <paramref name="min"/> and <paramref name="max"/> values</param>
        /// <param name="repId">The rep id of the map</param>
        /// <param name="token">The cancellation token to support cancellation of the operation</param>
        public void ExportHeatMap(string filename, Trait trait, double min, double max, DevicePropertyUnits units, DateTime? repId, CancellationToken token)
        {
            // Checking for cancellation first avoids opening the package at all when the export
            // was cancelled beforehand.
            token.ThrowIfCancellationRequested();

            // The package is built over the target path. The sheet is filled in memory and the
            // file is written only by Save, so a cancellation thrown before Save leaves the file
            // untouched.
            var pkg = new ExcelPackage(new System.IO.FileInfo(filename));

            ExportHeatMap(pkg, trait, min, max, units, repId, token);

            pkg.Save();
        }

        /// <summary>
        /// Exports the heat map to the provided <see cref="worksheet"/> and is the first operation to occur in the export heat map process
        /// </summary>
        /// <param name="worksheet">The <see cref="IWorksheet"/> which should receive the heat map data</param>
        /// <param name="trait">The <see cref="Trait"/> whose values should be exported into a heat map</param>
        /// <param name="minRaw">The raw low end of the heat map color legend.  Any value lower than this number will use the first color of the legend.  Specify <see cref="double.NaN"/> to have the value automatically calculated for you</param>
        /// <param name="maxRaw">The raw high end of the heat map color legend. Any value higher than this number will use the last color of the legend.  Specify <see cref="double.NaN"/> to have the value automatically calculated for you</param>
        /// <param name="units">The units in which the <paramref name="minRaw"/> and <paramref name="maxRaw"/> values will be displayed</param>
        /// <param name="repId">The rep id if this trait belongs to a map with multiple reps</param>
        /// <returns>A <see cref="HeatMapData"/> object with the minimum and maximum legend values calculated (or passed through),
        /// the <see cref="WorksheetAddress"/> of the heat map legend, the <see cref="WorksheetAddress"/> of the map according to <paramref name="worksheet"/></returns>
        public HeatMapData ExportHeatMap(IWorksheet worksheet, Trait trait, double minRaw, double maxRaw, DevicePropertyUnits units, DateTime? repId = null)
        {
            return ExportHeatMap(worksheet, trait, minRaw, maxRaw, units, repId, CancellationToken.None);
        }

        /// <summary>
        /// Exports the heat map to the provided <see cref="worksheet"/> and is the first operation to occur in the export heat map process
        /// </summary>
        /// <param name="worksheet">The <see cref="IWorksheet"/> which should receive the heat map data</param>
        /// <param name="trait">The <see cref="Trait"/> whose values should be exported into a heat map</param>
        /// <param name="minRaw">The raw low end of the heat map color legend.  Any value lower than this number will use the first color of the legend.  Specify <see cref="double.NaN"/> to have the value automatically calculated for you</param>
        /// <param name="maxRaw">The raw high end of the heat map color legend. Any value higher than this number will use the last color of the legend.  Specify <see cref="double.NaN"/> to have the value automatically calculated for you</param>
        /// <param name="units">The units in which the <paramref name="minRaw"/> and <paramref name="maxRaw"/> values will be displayed</param>
        /// <param name="repId">The rep id if this trait belongs to a map with multiple reps</param>
        /// <param name="token">The cancellation token to support cancellation of the operation</param>
        /// <returns>A <see cref="HeatMapData"/> object with the minimum and maximum legend values calculated (or passed through),
        /// the <see cref="WorksheetAddress"/> of the heat map legend, the <see cref="WorksheetAddress"/> of the map according to <paramref name="worksheet"/></returns>
        public HeatMapData ExportHeatMap(IWorksheet worksheet, Trait trait, double minRaw, double maxRaw, DevicePropertyUnits units, DateTime? repId, CancellationToken token)
        {
            // The limits are converted into display units once here, so they compare directly with
            // cell values, which get the same conversion.
            var min = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, minRaw);
            var max = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, maxRaw);

            HeatMapColorProvider.ColorDictionary colors = null;
            var passedColorsIn = false;
            // Fixed colours are built only when both limits are given. If either is NaN, the map
            // is written uncoloured and the actual value range is collected instead.
            if (!double.IsNaN(minRaw) && !double.IsNaN(maxRaw))
            {
                colors = HeatMapColorProvider.ToColorDictionary(GetColors(min, max, _interpolate), _interpolate);
                passedColorsIn = true;
            }
            else
            {
                // Without caller limits, min and max start at the opposite extremes so the first
                // plot value replaces both. If no plot has a value, they stay at these sentinels,
                // and the checks further down turn them into NaN.
                min = double.MaxValue;
                max = double.MinValue;
            }

            // Build map
            var mapAddress = AddMap(worksheet, 4, 4, (cell, physical, row, col) =>
            {
                token.ThrowIfCancellationRequested();

                var key = new PlotKey(physical);
                var trData = _storage.GetTraitData(new TraitDataKey(trait.Name, repId, key));

                // Plots with no trait record, or with neither value set, are left blank and do not
                // count towards the collected minimum or maximum.
                if (trData == null || (trData.DecimalValue == null && trData.NumericValue == null))
                    return;

                // The decimal value is used in preference to the numeric value when both are
                // present.
                var value = Convert.ToDouble(trData.DecimalValue ?? trData.NumericValue ?? default(double?));
                value = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, value);

                cell.SetValue(_sigFigFormatter.Convert(value)).SetAlignment(ContentAlignment.MiddleCenter);

                if (colors != null)
                {
                    // The dictionary is keyed by the lower bound of each colour band, so the
                    // lookup returns the band that holds the value.
                    var cellColor = colors[value];

                    cell.SetBackground(cellColor.ToDrawingColor())
                        .SetFontColor(HeatMapColorProvider.GetTextColor(cellColor).ToDrawingColor());
                }
                else
                {
                    // Limits are tracked in display units after conversion, so the Minimum and
                    // Maximum written below match the numbers shown in the cells.
                    if (value < min)
                        min = value;

                    if (value > max)
                        max = value;
                }
            });
            
            // Build map info
            var infoAddress = AddMapInfo(worksheet);
            // The trait settings block starts one blank row below the map information, in its
            // first column.
            var legendDataAddress = worksheet.Cells[infoAddress.NextRow + 1, infoAddress.BottomLeft.Column]
                .SetValue(string.Format(Resource.ExcelMapExporter_ExportHeatMap__0__Settings, trait.DisplayName), bold: true, underline: true)
                .Range;

            legendDataAddress = worksheet.Cells[legendDataAddress.NextRow, legendDataAddress.From.Column].SetValue("Minimum").Range;

            object minValue;
            // The untouched sentinel means no plot had a value. The Minimum cell is then left
            // empty, and NaN is returned so callers can tell there was no data.
            if (double.MaxValue.Equals(min))
            {
                minValue = null;
                min = double.NaN;
            }
            else
            {
                minValue = _sigFigFormatter.Convert(min);
            }

            object maxValue;
            // Same rule as for the minimum: no values means an empty Maximum cell and a NaN
            // result.
            if (double.MinValue.Equals(max))
            {
                maxValue = null;
                max = double.NaN;
            }
            else
            {
                maxValue = _sigFigFormatter.Convert(max);
            }

            worksheet.Cells[legendDataAddress.BottomRight.Row, legendDataAddress.NextColumn].SetValue(minValue);
            // The unit label follows the export's English or metric choice, not the unit of the
            // raw values.
            worksheet.Cells[legendDataAddress.BottomRight.Row, legendDataAddress.NextColumn + 1].SetValue(_units == Units.English ? units.EnglishUnit.ToShortString() : units.MetricUnit.ToShortString());

            worksheet.Cells[legendDataAddress.NextRow, legendDataAddress.From.Column].SetValue("Maximum");
            worksheet.Cells[legendDataAddress.NextRow, legendDataAddress.NextColumn].SetValue(maxValue);
            worksheet.Cells[legendDataAddress.NextRow, legendDataAddress.NextColumn + 1].SetValue(_units == Units.English ? units.EnglishUnit.ToShortString() : units.MetricUnit.ToShortString());

            // Build legend
            WorksheetAddress legendAddress = default(WorksheetAddress);
            // The legend is drawn only when the caller supplied both limits, because only then
            // were cell colours assigned. A zero-width range is skipped too, since it gives no
            // usable colour steps. Values found automatically are left to the conditional
            // formatting added by the ExcelPackage overload.
            if (passedColorsIn && Math.Abs(min - max) > double.Epsilon)
            {
                legendAddress = AddHeatMapLegend(worksheet, new CellLocation(legendDataAddress.NextRow + 2, legendDataAddress.BottomLeft.Column), min, max);
            }

            return new HeatMapData
            {
                Min = min,
                Max = max,
                LegendLocation = legendAddress,
                MapInfoLocation = infoAddress,
                MapLocation = mapAddress
            };
        }

        /// <summary>
        /// Exports a complete yield map along with yield map settings, colors in the map, and a legend
        /// </summary>
        /// <param name="filename">The full absolute path and filename to where the excel document should be created / updated</param>
        /// <param name="settings">The <see cref="YieldSettings"/> object which defines how the yield values are to be calculated</param>
        /// <param name="token">The cancellation token to support cancellation of the operation</param>
        public void ExportYieldMap(string filename, YieldSettings settings, CancellationToken token)
        {
            // As with the heat map, nothing reaches disk until Save, which runs only if the export
            // completes without throwing.
            var pkg = new ExcelPackage(new System.IO.FileInfo(filename));

            ExportYieldMap(pkg, settings, token);

            pkg.Save();
        }

        /// <summary>
        /// Exports a complete yield map along with yield map settings, colors in the map, and a legend
        /// </summary>
        /// <param name="filename">The full absolute path and filename to where the excel document should be created / updated</param>
        /// <param name="settings">The <see cref="YieldSettings"/> object which defines how the yield values are to be calculated</param>
        public void ExportYieldMap(string filename, YieldSettings settings)
        {
            ExportYieldMap(filename, settings, CancellationToken.None);
        }

        /// <summary>
        /// Exports a complete yield map along with yield map settings, colors in the map, and a legend
        /// </summary>
        /// <param name="worksheet">The worksheet object into which the yield map should be placed</param>
        /// <param name="settings">The <see cref="YieldSettings"/> object which defines how the yield values are to be calculated</param>
        public void ExportYieldMap(IWorksheet worksheet, YieldSettings settings)
        {
            ExportYieldMap(worksheet, settings, CancellationToken.None);
        }

        /// <summary>
        /// Exports a complete yield map along with yield map settings, colors in the map, and a legend
        /// </summary>
        /// <param name="worksheet">The worksheet object into which the yield map should be placed</param>
        /// <param name="settings">The <see cref="YieldSettings"/> object which defines how the yield values are to be calculated</param>
        /// <param name="token">The cancellation token to support cancellation of the operation</param>
        public void ExportYieldMap(IWorksheet worksheet, YieldSettings settings, CancellationToken token)
        {
            var mapInfoLocation = AddMapInfo(worksheet);
            worksheet.Cells[mapInfoLocation.BottomRight.Row, mapInfoLocation.NextColumn + 1].SetValue(Resource.YieldUnits, bold: true);

            string yieldUnitsStr;
            Unit yieldUnit;
            if (_units == Units.English)
            {
                yieldUnit = settings.IsForageYield ? YieldSettings.ForageEnglishYieldUnits.EnglishUnit : YieldSettings.EnglishYieldUnits.EnglishUnit;
                yieldUnitsStr = yieldUnit.ToLongString();
            }
            else
            {
                yieldUnit = YieldSettings.MetricYieldUnits.MetricUnit;
                yieldUnitsStr = yieldUnit.ToLongString();
            }

            worksheet.Cells[mapInfoLocation.BottomRight.Row, mapInfoLocation.NextColumn + 2].SetValue(yieldUnitsStr);

            // The yield settings start two rows below the last map information row, which leaves
            // one blank row between them.
            var currentRow = mapInfoLocation.BottomLeft.Row + 2;
            currentRow = worksheet.Cells[currentRow, 1].SetValue(Resource.YieldSettings, bold: true, underline: true).Range.NextRow;
            worksheet.Cells[currentRow, 1].SetValue(Resource.StandardBulkDensity);

            var bulkDensity = _sigFigFormatter.Convert(settings.GetStandardBulkDensity(_units));
            worksheet.Cells[currentRow, 2].SetValue(bulkDensity);
            currentRow = worksheet.Cells[currentRow, 3].SetValue(_units == Units.English ? YieldSettings.BulkDensityUnits.EnglishUnit.ToShortString() : YieldSettings.BulkDensityUnits.MetricUnit.ToShortString()).Range.NextRow;

            worksheet.Cells[currentRow, 1].SetValue(Resource.StandardMoisture);
            currentRow = worksheet.Cells[currentRow, 2].SetValue(settings.StandardMoisture).Range.NextRow;

            worksheet.Cells[currentRow, 1].SetValue(Resource.PlotWidth);
            worksheet.Cells[currentRow, 2].SetValue(_sigFigFormatter.Convert(settings.GetPlotWidth(_units)));
            currentRow = worksheet.Cells[currentRow, 3].SetValue(_units == Units.English ? YieldSettings.PlotDimensionsUnits.EnglishUnit.ToShortString() : YieldSettings.PlotDimensionsUnits.MetricUnit.ToShortString()).Range.NextRow;

            worksheet.Cells[currentRow, 1].SetValue(Resource.PlotDepth);
            worksheet.Cells[currentRow, 2].SetValue(_sigFigFormatter.Convert(settings.GetPlotDepth(_units)));
            currentRow = worksheet.Cells[currentRow, 3].SetValue(_units == Units.English ? YieldSettings.PlotDimensionsUnits.EnglishUnit.ToShortString() : YieldSettings.PlotDimensionsUnits.MetricUnit.ToShortString()).Range.NextRow;

            double maxYield = settings.GetMaximumYield(_units);
            double minYield = settings.GetMinimumYield(_units);

            worksheet.Cells[currentRow, 1].SetValue(Resource.MaximumYield);
            worksheet.Cells[currentRow, 2].SetValue(_sigFigFormatter.Convert(maxYield));
            currentRow = worksheet.Cells[currentRow, 3].SetValue(yieldUnit.ToShortString()).Range.NextRow;

            worksheet.Cells[currentRow, 1].SetValue(Resource.MinimumYield);
            worksheet.Cells[currentRow, 2].SetValue(_sigFigFormatter.Convert(minYield));
            currentRow = worksheet.Cells[currentRow, 3].SetValue(yieldUnit.ToShortString()).Range.NextRow;

            // The legend and the map colouring further down both use the limits in display yield
            // units.
            var yieldUnits = GetYieldUnits(_units, settings);

            var min = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(yieldUnits, minYield);
            var max = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(yieldUnits, maxYield);

            // Cancellation is checked before the legend and before the map, the two slow steps, so
            // a cancelled export stops between them.
            token.ThrowIfCancellationRequested();

            AddHeatMapLegend(worksheet, new CellLocation(currentRow + 1, 1), min, max);
            // Ten percent is reported once the settings and legend are written. AddMap then
            // reports from 10 up to 100.
            NotifyProgress(10);

            token.ThrowIfCancellationRequested();
            // The map goes at row 4, column 4. It sits to the right of the settings block in
            // columns 1 to 3, so the two do not overlap.
            AddYieldMap(worksheet, 4, 4, settings, _units, min, max, token);
        }

        #endregion //Interface Implementations

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // This is virtual so derived exporters can add behaviour when progress is raised.
            // Raising the event with no subscribers does nothing.
            ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Reports a progress change to <see cref="ProgressChanged"/> subscribers
        /// </summary>
        /// <param name="percentage">The percentage value of the progress that has changed</param>
        private void NotifyProgress(int percentage)
        {
            OnProgressChanged(new ProgressChangedEventArgs(percentage, null));
        }

        /// <summary>
        /// Gets a <see cref="IWorksheet"/> that will be filled with data.  Either makes a new worksheet or returns the existing worksheet of the current <paramref name="pkg"/>
        /// </summary>
        /// <param name="sheetname">The name of the worksheet to create or return</param>
        /// <param name="pkg">The <see cref="ExcelPackage"/> to create or search for the <paramref name="sheetname"/></param>
        /// <returns>A <see cref="IWorksheet"/> object that represents the worksheet</returns>
        private static IWorksheet GetWorksheet(string sheetname, ExcelPackage pkg)
        {
            if (pkg != null)
            {
                if (pkg.Workbook.Worksheets.Count > 0)
                {
                    // An existing sheet with the same name is deleted so a repeated export
                    // replaces it rather than failing on a duplicate name.
                    var worksheet = pkg.Workbook.Worksheets[sheetname];
                    if (worksheet != null)
                    {
                        pkg.Workbook.Worksheets.Delete(worksheet);
                    }
                }

                pkg.Workbook.Worksheets.Add(sheetname);
                var newWorksheet = pkg.Workbook.Worksheets[sheetname];
                newWorksheet.Name = sheetname;

                return new Worksheet(newWorksheet);
            }

            // Without a package, a standalone worksheet is returned that is tied only to the name.
            return new Worksheet(sheetname);
        }

        #region ExcelPackage Methods

        /// <summary>
        /// Exports a heat map
        /// </summary>
        /// <param name="pkg">The <see cref="ExcelPackage"/> that will receive the exported map</param>
        /// <param name="trait">The <see cref="Trait"/> to export the heat map for</param>
        /// <param name="min">The lowest value in the heat map legend</param>
        /// <param name="max">The highest value in the heat map legend</param>
        /// <param name="units">The <see cref="DevicePropertyUnits"/> which define the unit of measurement of the <paramref name="min"/> and <paramref name="max"/> values</param>
        /// <param name="repId">The rep id of the map</param>
        /// <param name="token">The cancellation token to be used for cancelling excel processing</param>
        internal void ExportHeatMap(ExcelPackage pkg, Trait trait, double min, double max, DevicePropertyUnits units, DateTime? repId, CancellationToken token)
        {
            var worksheet = GetWorksheet(trait.Name, pkg);

            var data = ExportHeatMap(worksheet, trait, min, max, units, repId, token);

            // Conditional formatting is added only when the limits were left for automatic
            // calculation, because in that case no cell colours were written during the export.
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                // A NaN result means the map had no values, so there is nothing to scale.
                if (double.IsNaN(data.Min) || double.IsNaN(data.Max)) return;

                min = data.Min;
                max = data.Max;

                // This rejects a range still holding the initial sentinels, so only real data gets
                // a colour scale.
                if (min > double.MinValue && min < double.MaxValue && max > double.MinValue && max < double.MaxValue)
                {
                    // The raw worksheet is fetched by trait name, matching the name GetWorksheet
                    // gave it, because conditional formatting needs the package's own worksheet
                    // object.
                    var excelSheet = pkg.Workbook.Worksheets[trait.Name];

                    // The map address includes header rows and columns on every side, so it is
                    // shrunk by one cell on each edge. For example, From (4,4) To (10,12) becomes
                    // (5,5) to (9,11), which covers only the plot cells.
                    var mapAddress = new WorksheetAddress
                    {
                        From = new CellLocation(data.MapLocation.TopLeft.Row + 1, data.MapLocation.TopLeft.Column + 1),
                        To = new CellLocation(data.MapLocation.BottomRight.Row - 1, data.MapLocation.BottomRight.Column - 1)
                    };

                    excelSheet.ConditionalFormatting.AddThreeColorScale(new ExcelAddress(mapAddress.Address));
                }
            }
        }
        #endregion //ExcelPackage Methods

        #region Export Helpers

        /// <summary>
        /// Gets the default color palette for the provided map <paramref name="maxValue"/> and <paramref name="minValue"/>
        /// </summary>
        /// <param name="minNumber">The minimum number that will be plotted in a heat map</param>
        /// <param name="maxNumber">The maximum number that will be plotted in a heat map</param>
        /// <param name="interpolate">true to interpolate colors, false to reduce colors that are close to eachother</param>
        /// <returns>A SortedDictionary keyed off of the minimum value in each map value range.  Thus minimum is inclusive and maximum is exclusive.</returns>
        public static SortedDictionary<double, MediaColor> GetColors(object minNumber, object maxNumber, bool interpolate = false)
        {
            // find out if the minimum was passed as a whole number
            bool wholenumbers = false;
            // Only boxed integer types count as whole numbers. Doubles, including whole-valued
            // doubles, leave this false.
            if(minNumber is int || minNumber is short || minNumber is long)
                wholenumbers = true;

            double min = Convert.ToDouble(minNumber);
            double max = Convert.ToDouble(maxNumber);

            int iDivs = HeatMapColorProvider.DEFAULT_COLOR_RANGES;
            double diff = HeatMapColorProvider.GetIncrement(min, max, iDivs);

            // if minimum is close we need to make slightly less divs to handle 'sparse' map data
            if (diff < 0.1)
            {
                while (HeatMapColorProvider.GetIncrement(min, max, iDivs) < 0.1)
                {
                    iDivs--;
                    if (iDivs == 1)
                        break;
                }
            }

            // here we check for map values that are due to snap to waypoint
            if (diff < 1.0 && wholenumbers)
                iDivs = (int)(max - min);

            // If the diffs are tooo big we need to increase the number of divs to make rather than steepen the gradient
            if (diff > 20)
            {
                while (HeatMapColorProvider.GetIncrement(min, max, iDivs) > 30)
                {
                    iDivs += 1;
                    if (iDivs >= HeatMapColorProvider.MAX_COLOR_RANGES) // 16 total divs is it or enough!
                        break;
                }
            }

            // The resulting dictionary can include entries keyed at double.MinValue and
            // double.MaxValue for below-minimum and above-maximum values, which CreateLegend
            // handles separately.
            return HeatMapColorProvider.CreateColors(min, max, iDivs);
        }

        /// <summary>
        /// Saves the yield map into the provided <see cref="ExcelPackage"/>
        /// </summary>
        /// <param name="pkg">The <see cref="ExcelPackage"/> to save the yield map into</param>
        /// <param name="settings">The <see cref="YieldSettings"/> object which defines how the yield values are to be calculated</param>
        /// <param name="token">The cancellation token to be used for cancelling excel processing</param>
        internal void ExportYieldMap(ExcelPackage pkg, YieldSettings settings, CancellationToken token)
        {
            var worksheet = GetWorksheet(Resource.Yield, pkg);
            token.ThrowIfCancellationRequested();

            ExportYieldMap(worksheet, settings, token);
        }

        /// <summary>
        /// Writes the map name, map size and units into the top left of the <paramref name="worksheet"/>
        /// </summary>
        /// <param name="worksheet">The worksheet to receive the map information</param>
        /// <returns>The <see cref="WorksheetAddress"/> of the map information</returns>
        private WorksheetAddress AddMapInfo(IWorksheet worksheet)
        {
            var mapSize = GetMapSize();

            // The layout is fixed: name in row 1, size in row 2 and units in row 3, across columns
            // A and B. That is why a constant address is returned.
            worksheet.Cells[1, 1].SetValue(Resource.Map_, 14, true);
            worksheet.Cells[1, 2].SetValue(MapInfo.Name, 14);
            worksheet.Cells[2, 1].SetValue(Resource.MapSize_ExcelMapExporter, bold: true);
            // The size is written as ranges deep by rows wide, for example "12x30".
            worksheet.Cells[2, 2].SetValue(mapSize.RangesDeep + "x" + mapSize.RowsWide);
            worksheet.Cells[3, 1].SetValue(Resource.Units_ExcelMapExporter, bold: true);
            worksheet.Cells[3, 2].SetValue(_units == Units.English ? Resource.English : Resource.Metric);

            return new WorksheetAddress("A1:B3");
        }

        /// <summary>
        /// Writes the range and row headers of the map and calls <paramref name="cellAction"/> for every plot cell
        /// </summary>
        /// <param name="worksheet">The worksheet to receive the map</param>
        /// <param name="startingRow">The worksheet row of the top headers</param>
        /// <param name="startingColumn">The worksheet column of the left headers</param>
        /// <param name="cellAction">The action that fills a plot cell given its physical plot position, worksheet row and worksheet column</param>
        /// <returns>The <see cref="WorksheetAddress"/> of the map including its headers</returns>
        private WorksheetAddress AddMap(IWorksheet worksheet, int startingRow, int startingColumn, Action<ICellRange, PlotPosition, int, int> cellAction)
        {
            // Worksheet rows run top to bottom while physical ranges count down from the top left
            // plot. Worksheet columns follow physical rows upwards from it.
            var mapSize = GetMapSize(MapInfo, SubMapInfo);
            var converter = new PhysicalToDisplayConverter(MapInfo, SubMapInfo);
            var topLeft = GetPhysicalTopLeft(MapInfo, SubMapInfo);

            var range = topLeft.Range;
            var row = topLeft.Row;

            // Range headers
            for (var worksheetRow = startingRow + 1; worksheetRow <= mapSize.RangesDeep + startingRow; worksheetRow++)
            {
                // Each range label is written both left and right of the map, so it stays visible
                // on wide maps.
                var displayRange = converter.CalculateDisplayRangePosition(range);
                worksheet.Cells[worksheetRow, startingColumn].SetValue(displayRange, bold: true).SetAlignment(ContentAlignment.MiddleRight);
                worksheet.Cells[worksheetRow, startingColumn + mapSize.RowsWide + 1].SetValue(displayRange, bold: true).SetAlignment(ContentAlignment.MiddleLeft);
                range--;
                // Range headers take progress from 10 to about 15 percent.
                NotifyProgress((int)(10 + (topLeft.Range - range) / (double)topLeft.Range * 100 * 0.05));
            }

            // Row headers
            for (var worksheetColumn = startingColumn + 1; worksheetColumn <= mapSize.RowsWide + startingColumn; worksheetColumn++)
            {
                var displayRow = converter.CalculateDisplayRowPosition(row);
                // Row labels are written both above and below the map.
                worksheet.Cells[startingRow, worksheetColumn].SetValue(displayRow, bold: true).SetAlignment(ContentAlignment.BottomCenter);
                worksheet.Cells[startingRow + mapSize.RangesDeep + 1, worksheetColumn].SetValue(displayRow, bold: true).SetAlignment(ContentAlignment.TopCenter);
                row++;
                // Row headers take progress from about 15 to 20 percent.
                NotifyProgress((int)(15 + (double)row / mapSize.RowsWide * 100 * 0.05));
            }

            // The counters are reset because the header loops above moved them past the map.
            range = topLeft.Range;
            row = topLeft.Row;
            var totalCells = mapSize.RangesDeep * mapSize.RowsWide;
            var processedCells = 0;
            // These start at the header position, so a map with no plots still returns an address
            // covering just the header corner.
            var lastRow = startingRow;
            var lastColumn = startingColumn;

            // Plot cells
            for (var worksheetRow = startingRow + 1; worksheetRow <= mapSize.RangesDeep + startingRow; worksheetRow++)
            {
                for (var worksheetColumn = startingColumn + 1; worksheetColumn <= mapSize.RowsWide + startingColumn; worksheetColumn++)
                {
                    cellAction?.Invoke(worksheet.Cells[worksheetRow, worksheetColumn], new PlotPosition(range, row), worksheetRow, worksheetColumn);

                    row++;
                    processedCells++;
                    // Plot cells take the remaining 20 to 100 percent. For example, 50 of 100
                    // cells reports 60.
                    NotifyProgress((int)(20 + (double)processedCells / totalCells * 100 * 0.8));
                    lastColumn = worksheetColumn;
                }

                // Data rows are made taller so the plot values and colours are easier to read.
                worksheet.Row(worksheetRow).Height = 30;
                range--;
                // The physical row restarts at the left edge for every worksheet row, while the
                // range steps down by one.
                row = topLeft.Row;
                lastRow = worksheetRow;
            }

            // The returned address runs from the top left header to the bottom right header, one
            // row and one column beyond the last plot cell.
            return new WorksheetAddress
            {
                From = new CellLocation(startingRow, startingColumn),
                To = new CellLocation(lastRow + 1, lastColumn + 1)
            };
        }

        /// <summary>
        /// Writes the yield of every plot into the map, colored according to the yield range
        /// </summary>
        /// <param name="worksheet">The worksheet to receive the yield map</param>
        /// <param name="startingRow">The worksheet row of the top headers</param>
        /// <param name="startingColumn">The worksheet column of the left headers</param>
        /// <param name="settings">The <see cref="YieldSettings"/> object which defines how the yield values are to be calculated</param>
        /// <param name="units">The <see cref="Units"/> of the yield values</param>
        /// <param name="minYield">The minimum yield of the color range</param>
        /// <param name="maxYield">The maximum yield of the color range</param>
        /// <param name="token">The cancellation token to support cancellation of the operation</param>
        private void AddYieldMap(IWorksheet worksheet, int startingRow, int startingColumn, YieldSettings settings, Units units, double minYield, double maxYield, CancellationToken token)
        {
            // The yield map always uses nine fixed colour divisions, unlike the heat map, which
            // sizes its divisions from the data through GetColors.
            var colors = HeatMapColorProvider.CreateColors(minYield, maxYield, HeatMapColorProvider.DEFAULT_COLOR_RANGES);
            var yieldProvider = new YieldProvider(_storage, units, settings);

            AddMap(worksheet, startingRow, startingColumn, (cell, physical, row, column) =>
            {
                token.ThrowIfCancellationRequested();

                // Plots without a computable yield are left blank and uncoloured.
                var yield = yieldProvider.GetDisplayYield(new PlotKey(physical.Range, physical.Row)).Result;
                if (!yield.HasValue)
                    return;

                var value = yield.Value;
                cell.SetValue(_sigFigFormatter.Convert(value)).SetAlignment(ContentAlignment.MiddleCenter);

                var cellColor = HeatMapColorProvider.GetColor(value, minYield, maxYield, colors, _interpolate, HeatMapColorProvider.DEFAULT_COLOR_RANGES);
                cell.SetBackground(cellColor.ToDrawingColor())
                    .SetFontColor(HeatMapColorProvider.GetTextColor(cellColor).ToDrawingColor());
            });
        }

        /// <summary>
        /// Gets the physical plot position shown in the top left corner of the exported map
        /// </summary>
        /// <param name="mapInfo">The <see cref="MapInfo"/> being exported</param>
        /// <param name="subMapInfo">The <see cref="SubMapInfo"/> being exported or null</param>
        /// <returns>The physical <see cref="PlotPosition"/> of the top left plot</returns>
        public static PlotPosition GetPhysicalTopLeft(MapInfo mapInfo, SubMapInfo subMapInfo)
        {
            var mapSize = GetMapSize(mapInfo, subMapInfo);

            // The top of the sheet shows the highest range of the sub map. For example, a start
            // range of 5 with a depth of 3 gives a top range of 7, and the column starts at the
            // sub map's first row.
            if (subMapInfo != null)
                return new PlotPosition(subMapInfo.StartPlotPosition.Range + mapSize.RangesDeep - 1, subMapInfo.StartPlotPosition.Row);

            // A whole map starts at its deepest range and row 1.
            return new PlotPosition(mapSize.RangesDeep, 1);
        }

        /// <summary>
        /// Gets the size of the map or sub map being exported
        /// </summary>
        /// <returns>The <see cref="MapSize"/> being exported</returns>
        private MapSize GetMapSize()
        {
            var mapInfo = MapInfo;
            SubMapInfo subMapInfo = null;

            // A sub map is looked up only when a name was supplied, so whole-map exports never
            // touch sub map storage.
            if (!string.IsNullOrEmpty(_subMapName))
                subMapInfo = SubMapInfo;

            return GetMapSize(mapInfo, subMapInfo);
        }

        /// <summary>
        /// Gets the size of the sub map if provided, else the size of the map
        /// </summary>
        /// <param name="mapInfo">The <see cref="MapInfo"/> being exported</param>
        /// <param name="subMapInfo">The <see cref="SubMapInfo"/> being exported or null</param>
        /// <returns>The <see cref="MapSize"/> being exported</returns>
        public static MapSize GetMapSize(MapInfo mapInfo, SubMapInfo subMapInfo)
        {
            if (subMapInfo != null)
            {
                // The end positions are inclusive, so one is added to each difference. For
                // example, ranges 5 to 7 give a depth of 3.
                var ranges = subMapInfo.EndPlotPosition.Range - subMapInfo.StartPlotPosition.Range;
                var rows = subMapInfo.EndPlotPosition.Row - subMapInfo.StartPlotPosition.Row;
                return new MapSize(ranges + 1, rows + 1);
            }

            return mapInfo.MapSize;
        }

        /// <summary>
        /// Writes the heat map legend starting at <paramref name="legendTopLeft"/>
        /// </summary>
        /// <param name="worksheet">The worksheet to receive the legend</param>
        /// <param name="legendTopLeft">The top left cell of the legend</param>
        /// <param name="min">The lowest value in the legend</param>
        /// <param name="max">The highest value in the legend</param>
        /// <returns>The <see cref="WorksheetAddress"/> of the legend</returns>
        private WorksheetAddress AddHeatMapLegend(IWorksheet worksheet, CellLocation legendTopLeft, double min, double max)
        {
            var legend = CreateLegend(min, max, _sigFigFormatter);

            var row = legendTopLeft.Row;
            var column = legendTopLeft.Column;

            worksheet.Cells[row, legendTopLeft.Column].SetValue("Legend", bold: true, underline: true);
            row++;

            // Entries arrive highest first, and each is written as a colour swatch with its label
            // beside it.
            foreach (var entry in legend)
            {
                worksheet.Cells[row, column].SetBackground(entry.Item1);
                worksheet.Cells[row, column + 1].SetValue(entry.Item2);
                row++;
            }

            // The address ends one row past the last entry and spans both the swatch column and
            // the label column.
            return new WorksheetAddress
            {
                From = legendTopLeft,
                To = new CellLocation(row, column + 1)
            };
        }

        /// <summary>
        /// Gets the units in which yield values are displayed
        /// </summary>
        /// <param name="units">The english or metric <see cref="Units"/></param>
        /// <param name="settings">The <see cref="YieldSettings"/> of the export</param>
        /// <returns>The <see cref="DevicePropertyUnits"/> of the yield</returns>
        private static DevicePropertyUnits GetYieldUnits(Units units, YieldSettings settings)
        {
            Unit unit;
            if (units == Units.Metric)
                unit = Unit.MetricTonsPerHectare;
            else if (settings.IsForageYield)
                unit = Unit.TonsPerAcre;
            else
                unit = Unit.BushelsPerAcre;

            return new DevicePropertyUnits(unit);
        }

        /// <summary>
        /// Creates the legend entries for the provided value range
        /// </summary>
        private IEnumerable<Tuple<System.Drawing.Color, string>> CreateLegend(double min, double max, SigFigFormatter formatter)
        {
            return CreateLegend(null, min, max, formatter);
        }

        /// <summary>
        /// Creates the legend entries for the provided value range, highest values first
        /// </summary>
        /// <param name="units">The units to convert the legend values into or null to leave them unconverted</param>
        /// <param name="min">The lowest value in the legend</param>
        /// <param name="max">The highest value in the legend</param>
        /// <param name="formatter">The formatter for the below minimum and above maximum entries</param>
        /// <returns>The legend colors with their labels</returns>
        private IEnumerable<Tuple<System.Drawing.Color, string>> CreateLegend(DevicePropertyUnits units, double min, double max, SigFigFormatter formatter)
        {
            var increment = HeatMapColorProvider.GetIncrement(min, max, HeatMapColorProvider.DEFAULT_COLOR_RANGES);
            var legend = new List<Tuple<System.Drawing.Color, string>>();

            foreach (var pair in GetColors(min, max, _interpolate))
            {
                // Entries keyed at double.MinValue and double.MaxValue are the out-of-range
                // colours. Their labels use the limits, for example "<2.5" and ">9.1".
                if (double.MinValue.Equals(pair.Key))
                {
                    legend.Add(new Tuple<System.Drawing.Color, string>(HeatMapColorProvider.BelowMinimum.ToDrawingColor(), "<" + formatter.Convert(min)));
                }
                else if (double.MaxValue.Equals(pair.Key))
                {
                    legend.Add(new Tuple<System.Drawing.Color, string>(HeatMapColorProvider.AboveMaximum.ToDrawingColor(), ">" + formatter.Convert(max)));
                }
                else
                {
                    var color = pair.Value.ToDrawingColor();
                    var from = pair.Key;

                    // With interpolation, each colour is labelled by its starting value alone.
                    // Otherwise the label is a band from the key up to the key plus a ninth of the
                    // range.
                    if (_interpolate)
                    {
                        if (units != null)
                            from = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, from);

                        legend.Add(new Tuple<System.Drawing.Color, string>(color, from.ToString("N1")));
                    }
                    else
                    {
                        // The band width comes from nine divisions. For example, min 0 and max 90
                        // give labels such as "10.0 - 20.0".
                        var to = pair.Key + increment;
                        if (units != null)
                        {
                            from = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, from);
                            to = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(units, to);
                        }

                        legend.Add(new Tuple<System.Drawing.Color, string>(color, from.ToString("N1") + " - " + to.ToString("N1")));
                    }
                }
            }

            // Colours are produced lowest first, so the list is reversed to put the highest values
            // at the top of the legend.
            legend.Reverse();
            return legend;
        }
        #endregion //Export Helpers

        #endregion //Methods

        #region Nested Types

        /// <summary>
        /// Describes information related to the legend and extents of a heat map in Excel
        /// </summary>
        public class HeatMapData
        {
            /// <summary>
            /// Gets or sets a <see cref="double"/> that describes the minimum value in the heat map legend
            /// </summary>
            public double Min { get; set; }

            /// <summary>
            /// Gets or sets a <see cref="double"/> that describes the maximum value in the heat map legend
            /// </summary>
            public double Max { get; set; }

            /// <summary>
            /// Gets or sets a <see cref="WorksheetAddress"/> object of the legend location
            /// </summary>
            public WorksheetAddress LegendLocation { get; set; }

            /// <summary>
            /// Gets or sets a <see cref="WorksheetAddress"/> object of the map information location
            /// </summary>
            public WorksheetAddress MapInfoLocation { get; set; }

            /// <summary>
            /// Gets or sets a <see cref="WorksheetAddress"/> object of the map location
            /// </summary>
            public WorksheetAddress MapLocation { get; set; }
        }

        /// <summary>
        /// Defines a formatter specifically for getting excel map export values formatted by their significant digits
        /// </summary>
        private class SigFigFormatter
        {
            /// <summary>
            /// Values are rounded to three significant figures.
            /// </summary>
            private readonly DecimalValueFormatter _formatter = new DecimalValueFormatter(3, 3) { UseSignificantFigures = true };
            private readonly Units _units;

            public SigFigFormatter(Units units)
            {
                _units = units;
            }

            /// <summary>
            /// Gets the <see cref="double"/> value formatted with significant digits
            /// </summary>
            /// <param name="value">The raw value to be formatted (unconverted to KPH or Km/H)</param>
            /// <returns>A <see cref="double"/> containing the requested number formatted with significant digits</returns>
            public double Convert(double value) => System.Convert.ToDouble(_formatter.GetValueAsString(value, _units));
        }

        #endregion //Nested Types
    }
}
