using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Wpf.Controls;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ELBELIA.Alta.Managers;

public sealed partial class PlotDataManager : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
{
    /// <summary>
    /// Logs messages for the <see cref="PlotDataManager"/> class.
    /// </summary>
    private static partial class SubCycleLog
    {
        /// <summary>
        /// Writes log messages when saving sub cycle data.
        /// </summary>
        /// <param name="logger">The logger to write messages to.</param>
        /// <param name="value">The value that was saved.</param>
        /// <param name="traitName">The name of the trait that was saved.</param>
        /// <param name="plotKey">Represents the plot to which data were saved.</param>
        /// <param name="repetitiveId">Represents the repetitive ID for the data.</param>
        /// <param name="cycle">The cycle of data saved.</param>
        /// <param name="subCycle">The sub cycle of data saved.</param>
        [LoggerMessage(
            Level = LogLevel.Debug,
            Message = "Saving data '{Value}' to trait {TraitName} for P:{PlotKey}.C:{Cycle}.S:{SubCycle}.R:{RepetitiveId}")]
        public static partial void SavingSubCycleData(
            ILogger logger,
            double value,
            string traitName,
            PlotKey plotKey,
            int cycle,
            int subCycle,
            RepetitiveId repetitiveId);
    }

    /// <summary>
    /// Represents a bundle of data for fine-grained sub cycle processing.
    /// </summary>
    private sealed class SubCycleDataBundle
    {
        /// <summary>
        /// Gets the observer number for the sub cycle.
        /// </summary>
        public required int Observer
        {
            get;
            init;
        }

        /// <summary>
        /// Gets the sub cycle position from the navigator and weight unit.
        /// </summary>
        public required PlotPosition PlotPosition
        {
            get;
            init;
        }

        /// <summary>
        /// Gets the plot key for the sub cycle.
        /// </summary>
        public required PlotKey PlotKey
        {
            get;
            init;
        }

        /// <summary>
        /// Gets the repetitive ID for the sub cycle.
        /// </summary>
        public required RepetitiveId RepetitiveId
        {
            get;
            init;
        }

        /// <summary>
        /// Gets the sub cycle data to be saved.
        /// </summary>
        public required SubCycleData SubCycleData
        {
            get;
            init;
        }
    }

    /// <inheritdoc />
    public async Task DoInTransaction(Func<IGeoMapStorage, Task<IReadOnlyList<MapSaveError>>> storageAction)
    {
        // The transaction runs on the cached storage, but the callback is handed the direct
        // storage, so every write inside it goes to the underlying map store under that single
        // transaction.
        var errors = await _mapProjectManager.MapAccess.CachedStorage.DoInTransaction<IReadOnlyList<MapSaveError>>(async _ => await storageAction(_mapProjectManager.MapAccess.Storage).ConfigureAwait(false), CancellationToken.None).ConfigureAwait(false);

        // Save errors come back as a result instead of being thrown, so each one is logged here
        // and the method still completes normally; an empty list logs nothing.
        foreach (var error in errors)
        {
            // Only the source exception and the property name are logged; the remaining error
            // details are not written.
            Log.ErrorSavingData(_logger, error.Exception.SourceException, error.Property.Name);
        }
    }

    /// <inheritdoc />
    public Task AddOrUpdateExecutedNavigations(ExecutedNavigationData executedNavigationData)
    {
        return _mapProjectManager.MapAccess.Storage.AddOrUpdateExecutedNavigations(executedNavigationData);
    }

    /// <summary>
    /// Saves the specified warning messages to the quick note trait for the specified plot key.
    /// </summary>
    /// <param name="plotKey">Represents the plot key for the quick note.</param>
    /// <param name="tareWarningData">The warning messages to be saved.</param>
    /// <returns>An awaitable task.</returns>
    internal async Task SaveTareWarningDataToQuickNote(PlotKey plotKey, List<string> tareWarningData)
    {
        // Notes for a repetitive weight trait are kept per day, so today's note is the one that
        // gets extended; otherwise the single non-repetitive note is used.
        var repetitiveId = _weightIsRepetitive ? RepetitiveId.Today : RepetitiveId.None;

        try
        {
            // The read and the write share one transaction so that warnings are appended to the
            // note as it stands at the time of the write.
            await _mapProjectManager.MapAccess.Storage.DoInTransaction(async _ =>
            {
                var existingNote = await _mapProjectManager.MapAccess.Storage.GetQuickNote(plotKey, repetitiveId).ConfigureAwait(false);

                // Warnings are appended to any existing note after " : ", joined by ", ". For
                // example, "wet" plus ["tare high", "drift"] gives "wet : tare high, drift". With
                // no existing note, only the joined warnings are saved, and an empty warning list
                // adds nothing after the separator.
                await _mapProjectManager.MapAccess.Storage.SaveQuickNote(existingNote + (string.IsNullOrEmpty(existingNote) ? string.Empty : " : ") + string.Join(", ", tareWarningData), plotKey, repetitiveId).ConfigureAwait(false);
            }, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the caller is never told whether the quick
            // note was saved.
            Log.ErrorSavingTareWarningQuickNote(_logger, ex, plotKey);
        }
    }
}
