/*
 * Holds nullable moisture, test weight and yield averages, with events for when each is being
 * recalculated and when it has changed. RequestRecalculate runs RecalculateAll, and
 * ChangeYieldSettings takes new yield settings.
 */
using System;

namespace ELBELIA.Alta.Map
{
    public interface IAverageProvider : IDisposable
    {
        /// <summary>
        /// Each average has one recalculating event and one changed event.
        /// </summary>
        event EventHandler MoistureAverageChanged;
        event EventHandler RecalculatingMoistureAverage;
        event EventHandler RecalculatingTestWeightAverage;
        event EventHandler RecalculatingYieldAverage;
        event EventHandler TestWeightAverageChanged;
        event EventHandler YieldAverageChanged;

        double? MoistureAverage { get; }
        DateTime? RepetitiveId { get; }
        double? TestWeightAverage { get; }
        double? YieldAverage { get; }
        void ChangeYieldSettings(YieldSettings yieldSettings);
        void RecalculateAll();
        /// <summary>The program's name for <see cref="RecalculateAll"/>.</summary>
        void RequestRecalculate() => RecalculateAll();
        void RecalculateMoisture();
        void RecalculateTestWeight();
        void RecalculateYield();
    }
}
