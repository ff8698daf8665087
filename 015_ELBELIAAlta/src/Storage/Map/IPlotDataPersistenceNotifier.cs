using System;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>Raised after plot, cycle and sub-sample data have been written to the map.</summary>
    public interface IPlotDataPersistenceNotifier
    {
        event EventHandler<PlotDataSavedEventArgs> PlotDataSaved;

        event EventHandler<CycleDataSavedEventArgs> CycleDataSaved;

        event EventHandler<SubSampleDataSavedEventArgs> SubSampleDataSaved;
    }
}
