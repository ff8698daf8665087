/*
 * Prints collection headers and per-plot results for an HM800 device to its console module
 * printer. The constructor subscribes to the device's tare warning and plot completed events, and
 * Dispose removes both. Tare warnings are queued under a lock and printed after the next plot's
 * results, or discarded if printing is off or the console is unavailable when the plot completes.
 * SetupForCollect prints the header before collection. The map data consumer properties, set from
 * outside, supply the map name, identifier names and current plot position that the printouts
 * read.
 */
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ELBELIA.Devices.HM800
{
    public sealed class ConsolePrinter : ICollectionAware, IMapDataConsumer, IDisposable
    {
        #region Constants

        /// <summary>
        /// Added to identifiers that are cut short to fit the printer's line.
        /// </summary>
        private const string Ellipsis = "..";
        #endregion





        #region Fields
        private readonly HM800Device _device;

        /// <summary>
        /// The tare warning handler and plot completion both use this list, so every access locks
        /// on the list itself.
        /// </summary>
        private readonly List<string> _warningsToPrint = new List<string>();

        #endregion

        #region Constructors

        public ConsolePrinter(HM800Device device)
        {
            if (device == null) throw new ArgumentNullException("device");
            _device = device;

            device.TareWarning += WhenTareWarningOccurs;

            device.PlotCompleted += WhenPlotCompletes;
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Nothing prints unless the printer is enabled and the console module exists and is
        /// connected. Each measurement is fetched only when it is enabled and an aggregator exists;
        /// a missing value prints as blanks. In time point entry mode the moisture and test weight
        /// averages receive the device's FlushesDuringStrip count, otherwise 0.
        /// </summary>
        private void WhenPlotCompletes(object sender, CollectionEventArgs e)
        {
            if (!_device.PrinterEnabled || _device.ConsoleModule == null || !_device.ConsoleModule.ConnectionAvailable)
            {
                // just clear out our warnings
                lock (_warningsToPrint)
                {
                    _warningsToPrint.Clear();
                }
                return;
            }

            GrainGagePlotValue weightValue = null;
            GrainGagePlotValue moistureValue = null;
            GrainGagePlotValue testWeightValue = null;

            if (_device.WeightEnabled && _device.GrainMeasurementAggregator != null)
            {
                weightValue = _device.GrainMeasurementAggregator.GetTotalWeight(e.Observer);
            }

            if (_device.MoistureEnabled && _device.GrainMeasurementAggregator != null)
            {
                moistureValue = _device.GrainMeasurementAggregator.GetAverageMoisture(e.Observer,
                    _device.CollectionMode == CollectionMode.TimePointEntry ? _device.FlushesDuringStrip : 0);
            }

            if (_device.TestWeightEnabled && _device.GrainMeasurementAggregator != null)
            {
                testWeightValue = _device.GrainMeasurementAggregator.GetAverageTestWeight(e.Observer,
                    _device.CollectionMode == CollectionMode.TimePointEntry ? _device.FlushesDuringStrip : 0);
            }

            Print(weightValue, moistureValue, testWeightValue);
            // Warnings print here even when Print returned early because there was no
            // DataPosition.
            PrintWarnings();
        }

        private void WhenTareWarningOccurs(object sender, TareWarningEventArgs e)
        {
            lock (_warningsToPrint)
            {
                _warningsToPrint.Add(Devices.Properties.Resource.TareWarning);
                // Each tare warning adds two lines. The first is the resource heading. The second
                // is indented and holds the first element of the property's DisplayName, a
                // semicolon, the tare value in display units and the short unit name.
                _warningsToPrint.Add("   " + e.DeviceProperty.DisplayName[0] + "; " +
                                (DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(e.DeviceProperty.Formatter,
                                e.DeviceProperty.DevicePropertyUnits, e.TareValue)) + DevicePropertyFormatter.ConvertToDisplayUnitsShort(e.DeviceProperty.DevicePropertyUnits));
            }
        }

        #endregion

        #region IMapDataConsumer
        /// <summary>
        /// Gets or sets the DataPosition to use for grabbing the
        /// id1/Range/row values.
        /// </summary>
        public DataPosition DataPosition { get; set; }

        /// <summary>
        /// Gets or sets the data extractor to use.
        /// </summary>
        public IMapDataExtractor Extractor { get; set; }

        /// <summary>
        /// Gets the properties that describe the ids being used currently.
        /// </summary>
        public IdentifierConfiguration Identifiers { get; set; }

        public MapContext MapContext { get; set; }

        #endregion


        private void Print(GrainGagePlotValue weightValue, GrainGagePlotValue moistureValue, GrainGagePlotValue testWeightValue)
        {
            if (DataPosition == null) return;

            // The first line is range and row joined by the culture's list separator and padded to
            // 8 characters, followed by Id2 if present. With a comma separator, range 3 and row 12
            // give "3,12    ".
            string range = DataPosition.DisplayRange + CultureInfo.CurrentCulture.TextInfo.ListSeparator + DataPosition.DisplayRow;
            range = range.PadRight(8);

            if (!string.IsNullOrEmpty(DataPosition.Id2))
            {
                string id2 = DataPosition.Id2;
                // An Id2 longer than 13 keeps its last 13 characters after the ellipsis, 15
                // characters in all; a 20-character id keeps characters 8 through 20.
                if (id2.Length > 13)
                    id2 = Ellipsis + id2.Substring((id2.Length - 13), 13);
                range += id2;
            }

            _device.ConsoleModule.Print(range);

            if (!string.IsNullOrEmpty(DataPosition.Id3))
            {
                string id3 = DataPosition.Id3;
                // Id3 goes on its own line; above 23 characters it becomes the ellipsis plus the
                // last 21, exactly 23 characters.
                if (id3.Length > 23)
                    id3 = Ellipsis + id3.Substring(id3.Length - 21, 21);
                _device.ConsoleModule.Print(id3);
            }

            // The result line holds weight, moisture and test weight in the order of the W M TW
            // heading; weight gets a leading space and is padded to 8, the others to 7.
            var displayWeight = FormatValueForPrinting(GrainGageDataUnits.WeightDataSourceUnits,
                GrainGageDataUnits.WeightDataSourceFormatter, weightValue, 8, true);
            var displayMoisture = FormatValueForPrinting(GrainGageDataUnits.MoistureDataSourceUnits,
                GrainGageDataUnits.MoistureDataSourceFormatter, moistureValue, 7, false);
            var displayTestWeight = FormatValueForPrinting(GrainGageDataUnits.TestWeightDataSourceUnits,
                GrainGageDataUnits.TestWeightDataSourceFormatter, testWeightValue, 7, false);

            _device.ConsoleModule.Print(displayWeight + displayMoisture + displayTestWeight);

            PrintWarnings();
        }

        private void PrintWarnings()
        {
            // print our pending warnings
            lock (_warningsToPrint)
            {
                foreach (var warning in _warningsToPrint)
                {
                    // Warnings go through the device's Print rather than straight to the console
                    // module.
                    _device.Print(warning);
                }
                _warningsToPrint.Clear();
            }
        }


        /// <summary>
        /// Prints the collection header in this order: the moisture curve name when moisture is
        /// enabled and a curve is named; a banner with map name, date and time when a map is named;
        /// the identifier column names; then the W M TW heading and a rule. Like plot printing, it
        /// does nothing when the printer or console is unavailable.
        /// </summary>
        public void SetupForCollect()
        {
            if (!_device.PrinterEnabled || _device.ConsoleModule == null || !_device.ConsoleModule.ConnectionAvailable)
            {
                return;
            }

            if (_device.MoistureEnabled && !string.IsNullOrEmpty(_device.AnalogModule.MoistureCurve.Name))
            {
                _device.ConsoleModule.Print("\r\n" + Resource.ConsolePrinter_SetupForCollect_ + "\r");
                _device.ConsoleModule.Print(_device.AnalogModule.MoistureCurve.Name);
            }

            if (MapContext != null && !string.IsNullOrEmpty(MapContext.MapName))
            {
                _device.ConsoleModule.Print("~~~~~~~~~~~~~~~~~~~~~~~");

                _device.ConsoleModule.Print(MapContext.MapName);
                _device.ConsoleModule.Print(Resource.ConsolePrinter_SetupForCollect_Date__ + DateTime.Now.ToShortDateString());
                _device.ConsoleModule.Print(Resource.ConsolePrinter_SetupForCollect_Time__ + DateTime.Now.ToLongTimeString());

                _device.ConsoleModule.Print("~~~~~~~~~~~~~~~~~~~~~~~");
            }

            if (Identifiers != null)
            {
                if (string.IsNullOrEmpty(Identifiers.Id2Name))
                {
                    _device.ConsoleModule.Print(Identifiers.RangeRowDisplayName);
                }
                else
                {
                    // An Id2 display name over 12 characters is cut to 12 and followed by the
                    // ellipsis, 14 in all, after the range/row name padded to 10. An Id3 name is
                    // cut to 20 with no ellipsis and is printed only when an Id2 name is set.
                    var id2 = (Identifiers.Id2DisplayName.Length > 12)
                        ? Identifiers.Id2DisplayName.Substring(0, 12) + Ellipsis
                        : Identifiers.Id2DisplayName;
                    _device.ConsoleModule.Print(Identifiers.RangeRowDisplayName.PadRight(10) + id2);

                    if (!string.IsNullOrEmpty(Identifiers.Id3Name))
                    {
                        var id3 = (Identifiers.Id3DisplayName.Length > 20)
                            ? Identifiers.Id3DisplayName.Substring(0, 20)
                            : Identifiers.Id3DisplayName;
                        _device.ConsoleModule.Print(id3);
                    }
                }
            }

            _device.ConsoleModule.Print(" W     M      TW\\n");
            _device.ConsoleModule.Print("~~~~~~~~~~~~~~~~~~~~~~~");
        }

        /// <summary>
        /// Missing, NaN or unit-less values print as 7 spaces whatever width is requested, so a
        /// blank weight column is 7 characters wide while a filled one is at least 9. Metric and
        /// English convert from the source units before formatting. The two per-area and per-head
        /// display modes format the stored value unchanged in the display units, and any other
        /// display units throw ArgumentOutOfRangeException.
        /// </summary>
        [Localizable(false)]
        private static string FormatValueForPrinting(DevicePropertyUnits units, IDevicePropertyValueFormatter formatter,
            GrainGagePlotValue data, int rightPadding, bool padLeft1)
        {
            string returnData;
            if (data == null || !data.Data.HasValue || double.IsNaN(data.Data.Value) || units == null)
            {
                returnData = string.Empty.PadRight(7);
            }
            else
            {
                switch (DevicePropertyFormatter.DisplayUnits)
                {
                    case Units.Metric:
                    {
                        if (padLeft1)
                        {
                            returnData = " " +
                                         formatter.GetValueAsString((double)units.ConvertToMetric(data.Value), Units.Metric).PadRight(rightPadding);
                        }
                        else
                        {
                            returnData =
                                formatter.GetValueAsString((double)units.ConvertToMetric(data.Value), Units.Metric).PadRight(rightPadding);
                        }
                        break;
                    }
                    case Units.English:
                    {
                        if (padLeft1)
                        {
                            returnData = " " +
                                         formatter.GetValueAsString((double)units.ConvertToEnglish(data.Value), Units.English).PadRight(rightPadding);
                        }
                        else
                        {
                            returnData =
                                formatter.GetValueAsString((double)units.ConvertToEnglish(data.Value), Units.English).PadRight(rightPadding);
                        }
                        break;
                    }
                    case Units.MetricTonPerHectare:
                    case Units.MetricKgPerHead:
                    {
                        if (padLeft1)
                        {
                            returnData = " " + formatter.GetValueAsString((double)data.Value, DevicePropertyFormatter.DisplayUnits).PadRight(rightPadding);
                        }
                        else
                        {
                            returnData = formatter.GetValueAsString((double)data.Value, DevicePropertyFormatter.DisplayUnits).PadRight(rightPadding);
                        }
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return returnData;
        }

        /// <summary>
        /// Removing both handlers stops further printing and warning queuing for this device.
        /// </summary>
        public void Dispose()
        {
            _device.TareWarning -= WhenTareWarningOccurs;
            _device.PlotCompleted -= WhenPlotCompletes;
        }
    }
}
