/*
 * Declares the per-map store of trait definitions and their readings, addressed by plot key or by
 * a trait data key, with optional cycle, sub-cycle and repeat-day dimensions. Many queries and
 * saves come in pairs: one takes a nullable repeat-day DateTime and one leaves it out. Plain and
 * cycle readings are saved through four typed overloads (string, DateTime, double, int). Export
 * state is kept per reading: unexported readings can be listed for the whole map or for one plot,
 * and are then marked exported one key at a time.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Traits of a map and the data collected for them.
    /// </summary>
    public interface ITraitStorage
    {
        void DeleteTrait(string traitName);

        void DeleteTraitData(TraitDataKey traitDataKey);

        GrainGageData GetAllGrainGageData(PlotKey plotKey);

        IList<Trait> GetAllTraits();

        /// <summary>
        /// The int keys of the result line up with the int cycle taken by the overload below, so
        /// each entry groups the readings of one cycle.
        /// </summary>
        Dictionary<int, IList<TraitData>> GetCycleDataForPlot(PlotKey plotKey);

        IList<TraitData> GetCycleDataForPlot(PlotKey plotKey, int cycle);

        TraitData GetCycleDataForPlot(TraitDataKey traitDataKey, int cycle);

        /// <summary>
        /// Same grouping for a single trait of one plot, with one reading per cycle number instead
        /// of a list.
        /// </summary>
        Dictionary<int, TraitData> GetCycleDataForPlot(TraitDataKey traitDataKey);

        double? GetMoistureData(PlotKey plotKey, DateTime? repetitiveId);

        double? GetMoistureData(PlotKey plotKey);

        IList<DateTime> GetRepetitiveIds(string repetitiveTraitName, bool includeToday);

        double? GetTestWeightData(PlotKey plotKey, DateTime? repetitiveId);

        double? GetTestWeightData(PlotKey plotKey);

        Trait GetTrait(string traitName);

        TraitData GetTraitData(TraitDataKey traitDataKey);

        TraitData GetTraitData(TraitDataKey traitDataKey, int cycleNumber);

        IList<TraitData> GetTraitDataForPlot(PlotKey plotKey);

        IList<TraitData> GetUnExportedTraitData();

        IList<TraitData> GetUnExportedTraitDataForPlot(PlotKey plotKey);

        double? GetWeightData(PlotKey plotKey, DateTime? repetitiveId);

        double? GetWeightData(PlotKey plotKey);

        bool HasAllGrainGageData(PlotKey plotKey);

        bool HasAllGrainGageData(PlotKey plotKey, DateTime? repetitiveId);

        bool HasAnyData(PlotKey plotKey);

        bool HasAnyGrainGageData(PlotKey plotKey);

        bool HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId);

        bool HasCustomTraitData(PlotKey plotKey, DateTime? repetitiveId);

        bool HasCustomTraitData(PlotKey plotKey);

        /// <summary>
        /// traits is a params array, so callers list trait names inline; the overload without a
        /// repeat day takes the same trait list.
        /// </summary>
        bool HasDataForAllTraits(PlotKey plotKey, DateTime? repetitiveId, params string[] traits);

        bool HasDataForAllTraits(PlotKey plotKey, params string[] traits);

        bool HasDataForAnyTrait(PlotKey plotKey, DateTime? repetitiveId, params string[] traits);

        bool HasDataForAnyTrait(PlotKey plotKey, params string[] traits);

        /// <summary>
        /// Takes the trait names to exclude, where the two methods above take the names to look
        /// for.
        /// </summary>
        bool HasDataForTraitsOtherThan(PlotKey plotKey, DateTime? repetitiveId, params string[] traits);

        bool HasDataForTraitsOtherThan(PlotKey plotKey, params string[] traits);

        bool HasMoistureData(PlotKey plotKey);

        bool HasMoistureData(PlotKey plotKey, DateTime? repetitiveId);

        bool HasTestWeightData(PlotKey plotKey, DateTime? repetitiveId);

        bool HasTestWeightData(PlotKey plotKey);

        bool HasWeightData(PlotKey plotKey);

        bool HasWeightData(PlotKey plotKey, DateTime? repetitiveId);

        /// <summary>
        /// Marks one reading per call; GetUnExportedTraitData and GetUnExportedTraitDataForPlot are
        /// where the readings still to export are found.
        /// </summary>
        void MarkTraitDataAsExported(TraitDataKey traitDataKey);

        void SaveCycleData(string value, TraitDataKey traitDataKey, int cycle);

        void SaveCycleData(DateTime value, TraitDataKey traitDataKey, int cycle);

        void SaveCycleData(double value, TraitDataKey traitDataKey, int cycle);

        /// <summary>
        /// The only sub-cycle save, and it takes only double; there are no string, DateTime or int
        /// forms as there are for cycles.
        /// </summary>
        void SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle);

        void SaveCycleData(int value, TraitDataKey traitDataKey, int cycle);

        void SaveMoistureData(double value, PlotKey plotKey);

        void SaveMoistureData(double value, PlotKey plotKey, DateTime? repetitiveId);

        void SaveTestWeightData(double value, PlotKey plotKey);

        void SaveTestWeightData(double value, PlotKey plotKey, DateTime? repetitiveId);

        void SaveTrait(Trait trait);

        void SaveTraitData(string value, TraitDataKey traitDataKey);

        void SaveTraitData(DateTime value, TraitDataKey traitDataKey);

        void SaveTraitData(double value, TraitDataKey traitDataKey);

        void SaveTraitData(int value, TraitDataKey traitDataKey);

        void SaveWeightData(double value, PlotKey plotKey);

        void SaveWeightData(double value, PlotKey plotKey, DateTime? repetitiveId);
    }
}
