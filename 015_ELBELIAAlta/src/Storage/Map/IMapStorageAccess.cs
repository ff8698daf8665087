/*
 * Bundles what belongs to one opened map: two IGeoMapStorage views of it, a data extractor, its
 * context and display converter. Change events are split by kind, each with its own argument type,
 * so a listener subscribes only to the changes it shows.
 */
using System;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Access to one opened map: its storage (plain and cached), data extractor, context,
    /// display converter and change events.
    /// </summary>
    public interface IMapStorageAccess : IDisposable
    {
        event EventHandler Disposed;

        event EventHandler<PlotDataChangedEventArgs<IdentifierDataKey>> IdentifierDataChanged;

        event EventHandler<IdentifierDeletedEventArgs> IdentifierDeleted;

        event EventHandler<IdentifierSavedEventArgs> IdentifierSaved;

        event EventHandler<MapInfoUpdatedEventArgs> MapInfoUpdated;

        event EventHandler<PlotDeletedEventArgs> PlotDeleted;

        event EventHandler<PlotSavedEventArgs> PlotSaved;

        event EventHandler<QuickNoteChangedEventArgs> QuickNoteChanged;

        event EventHandler<SettingChangedEventArgs> SettingChanged;

        event EventHandler<TemplateChangedEventArgs> TemplateChanged;

        event EventHandler<PlotDataChangedEventArgs<TraitDataKey>> TraitDataChanged;

        event EventHandler<TraitDeletedEventArgs> TraitDeleted;

        event EventHandler<TraitSavedEventArgs> TraitSaved;

        event EventHandler<SequenceNumberChangedEventArgs> SequenceNumberChanged;

        /// <summary>
        /// Same interface as Storage, so either can be passed where an IGeoMapStorage is expected.
        /// </summary>
        IGeoMapStorage CachedStorage { get; }

        IMapDataExtractor DataExtractor { get; }

        /// <summary>
        /// IsDisposed lets callers that subscribed after the Disposed event check that state
        /// directly.
        /// </summary>
        bool IsDisposed { get; }

        bool IsLoaded { get; }

        MapProjectContext MapContext { get; }

        PhysicalToDisplayConverter PlotDisplayConverter { get; }

        IGeoMapStorage Storage { get; }
    }
}
