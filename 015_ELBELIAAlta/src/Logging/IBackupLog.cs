/*
 * Writes a map's backup log as CSV rows through the ICsvWriter given to Initialize: a header,
 * cycle and plot-total rows, raw field lists and trait data. Initialized and MapName report the
 * current setup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Logging
{
    public interface IBackupLog
    {
        void Initialize(string mapName, ICsvWriter writer);
        bool Initialized { get; }
        string MapName { get; }
        void WriteHeader(IList<string> header);
        void LogCycle(DateTime time, CycleData data, int cycleCount, PlotPosition plot, PhysicalToDisplayConverter plotDisplayConverter, string id2);
        void LogPlotTotal(DateTime time, PlotData data, PlotPosition plot, PhysicalToDisplayConverter plotDisplayConverter, string id2);
        void LogData(DateTime time, Dictionary<string, string> data, PlotPosition plot, Identifier id2);
        void LogData(IList<string> data);
        Task LogTraitData(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, TraitData data);
        /// <summary>
        /// The same kind of cycle row as the other LogCycle, but with range and row given as text
        /// instead of a plot and a converter.
        /// </summary>
        void LogCycle(DateTime time, CycleData cycleData, int cycleCount, string range, string row, string id2);
        IList<string> SortHeader(IEnumerable<string> header);
        Task LogTraitData(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, TraitDataKey traitData, string stringValue);
    }
}
