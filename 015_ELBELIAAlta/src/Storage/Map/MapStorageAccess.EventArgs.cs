/*
 * Event payloads for saved cycle data, sub-sample data and plot data. Each records the plot
 * position, the observer number, the relevant flags and the saved data object. Setters are
 * private, so values stay fixed once constructed. The short constructors for cycle and plot saves
 * supply an empty DataMap. PlotPosition derives a new position from Plot's range and row on every
 * read, or null when Plot is null.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    public class CycleDataSavedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Reads CycleNumber and IsFlush from cycleData, so cycleData must not be null on this
        /// path; DataMap starts as a new empty dictionary.
        /// </summary>
        public CycleDataSavedEventArgs(DataPosition plot, int observer, CycleData cycleData)
            : this(plot, observer, cycleData.CycleNumber, cycleData.IsFlush, new Dictionary<string, object>(), cycleData)
        {
        }

        /// <summary>
        /// cycleNumber and flush are stored as given, without checking them against cycleData.
        /// </summary>
        public CycleDataSavedEventArgs(DataPosition plot, int observer, int cycleNumber, bool flush, Dictionary<string, object> dataMap, CycleData cycleData)
        {
            CycleData = cycleData;
            Observer = observer;
            CycleNumber = cycleNumber;
            Flush = flush;
            Plot = plot;
            DataMap = dataMap;
        }

        // ReSharper disable once AutoPropertyCanBeMadeGetOnly.Global
        public int CycleNumber { get; private set; }

        /// <summary>
        /// Holds the caller's dictionary instance, so changes made through either reference are
        /// visible to both.
        /// </summary>
        public Dictionary<string, object> DataMap { get; private set; }

        public CycleData CycleData { get; private set; }

        public bool Flush { get; private set; }

        public int Observer { get; private set; }

        public DataPosition Plot { get; private set; }

        /// <summary>
        /// Builds a new PlotPosition on each read from Plot.Range and Plot.Row.
        /// </summary>
        public PlotPosition PlotPosition
        {
            get { return Plot == null ? null : new PlotPosition(Plot.Range, Plot.Row); }
        }
    }

    public class SubSampleDataSavedEventArgs : AsyncEventArgs
    {
        public SubSampleDataSavedEventArgs(DataPosition plot, int observer, int cycleNumber, int subSampleNumber, bool flush, SubSampleData data)
        {
            Observer = observer;
            CycleNumber = cycleNumber;
            Flush = flush;
            Plot = plot;
            SubSampleNumber = subSampleNumber;
            Data = data;
        }

        public int CycleNumber { get; private set; }

        public int SubSampleNumber { get; private set; }

        public SubSampleData Data { get; private set; }

        public bool Flush { get; private set; }

        public int Observer { get; private set; }

        public DataPosition Plot { get; private set; }

        public PlotPosition PlotPosition
        {
            get { return Plot == null ? null : new PlotPosition(Plot.Range, Plot.Row); }
        }
    }

    public class PlotDataSavedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Supplies a new empty DataMap and forwards to the full constructor.
        /// </summary>
        public PlotDataSavedEventArgs(DataPosition plot, int observer, bool overwrite, PlotData plotData)
            : this(plot, observer, overwrite, new Dictionary<string, object>(), plotData)
        {
        }

        public PlotDataSavedEventArgs(DataPosition plot, int observer, bool overwrite, Dictionary<string, object> dataMap, PlotData plotData)
        {
            PlotData = plotData;
            Observer = observer;
            Overwrite = overwrite;
            DataMap = dataMap;
            Plot = plot;
        }

        public PlotData PlotData { get; private set; }

        public Dictionary<string, object> DataMap { get; private set; }

        public int Observer { get; private set; }

        public bool Overwrite { get; private set; }

        public DataPosition Plot { get; private set; }

        public PlotPosition PlotPosition
        {
            get { return Plot == null ? null : new PlotPosition(Plot.Range, Plot.Row); }
        }
    }
}
