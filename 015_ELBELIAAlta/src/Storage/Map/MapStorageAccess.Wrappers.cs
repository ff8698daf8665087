/*
 * Stands in for an IMapStorageAccess that can be swapped at run time. LoadMapAccess detaches from
 * and disposes the current access, then hooks every event of the new one and re-raises it through
 * the wrapper's own events with the original sender. Because of this, subscribers on the wrapper
 * keep receiving events across swaps. The properties read straight from the current access, so
 * they require IsLoaded to be true. Dispose detaches, disposes and clears the wrapped access.
 * Small event-argument types for data-key changes, setting changes and trait data deletion follow
 * the wrapper.
 */
using System;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Wraps a MapStorageAccess for abstraction.
    /// </summary>
    public class MapStorageAccessWrapper : IMapStorageAccess, IDisposable
    {
        /// <summary>
        /// The wrapper owns this access: it disposes the access when it is replaced or when the
        /// wrapper is disposed. The field is null before the first load and after Dispose.
        /// </summary>
        IMapStorageAccess _access;

        #region Implementation of IMapStorageAccess

        /// <summary>
        /// Each event below is raised only by re-raising the matching event of the wrapped access.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Flag indicating if the storage is disposed or not.
        /// </summary>
        public bool IsDisposed => _access.IsDisposed;

        public event EventHandler<PlotDataChangedEventArgs<IdentifierDataKey>> IdentifierDataChanged;

        public event EventHandler<IdentifierDeletedEventArgs> IdentifierDeleted;

        public event EventHandler<IdentifierSavedEventArgs> IdentifierSaved;

        public event EventHandler<MapInfoUpdatedEventArgs> MapInfoUpdated;

        public event EventHandler<PlotDeletedEventArgs> PlotDeleted;

        public event EventHandler<PlotSavedEventArgs> PlotSaved;

        public event EventHandler<QuickNoteChangedEventArgs> QuickNoteChanged;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public event EventHandler<TemplateChangedEventArgs> TemplateChanged;

        public event EventHandler<PlotDataChangedEventArgs<TraitDataKey>> TraitDataChanged;

        public event EventHandler<TraitDeletedEventArgs> TraitDeleted;

        public event EventHandler<TraitSavedEventArgs> TraitSaved;

        public event EventHandler<SequenceNumberChangedEventArgs> SequenceNumberChanged;

        /// <summary>
        /// Gets the cached storage.
        /// </summary>
        public IGeoMapStorage CachedStorage => _access.CachedStorage;

        /// <summary>
        /// Each forwarding property reads the current access on every call, so after a swap it
        /// returns the new access's values.
        /// </summary>
        public IMapDataExtractor DataExtractor => _access.DataExtractor;

        public MapProjectContext MapContext => _access.MapContext;

        public PhysicalToDisplayConverter PlotDisplayConverter => _access.PlotDisplayConverter;

        /// <summary>
        /// Gets the storage object.
        /// </summary>
        public IGeoMapStorage Storage => _access.Storage;

        #endregion

        #region Access

        /// <summary>
        /// True while an access is wrapped.
        /// </summary>
        public bool IsLoaded => _access != null;

        /// <summary>
        /// Passing the access already held returns early, so it is not disposed and then re-hooked.
        /// Passing null disposes the current access and leaves the wrapper empty.
        /// </summary>
        public void LoadMapAccess(IMapStorageAccess mapStorageAccess)
        {
            if (ReferenceEquals(_access, mapStorageAccess))
            {
                return;
            }

            if (_access != null)
            {
                _access.Disposed -= WhenDisposed;
                _access.IdentifierDataChanged -= WhenIdentifierDataChanged;
                _access.IdentifierDeleted -= WhenIdentifierDeleted;
                _access.IdentifierSaved -= WhenIdentifierSaved;
                _access.MapInfoUpdated -= WhenMapInfoUpdated;
                _access.PlotDeleted -= WhenPlotDeleted;
                _access.PlotSaved -= WhenPlotSaved;
                _access.QuickNoteChanged -= WhenQuickNoteChanged;
                _access.SettingChanged -= WhenSettingChanged;
                _access.TemplateChanged -= WhenTemplateChanged;
                _access.TraitDataChanged -= WhenTraitDataChanged;
                _access.TraitDeleted -= WhenTraitDeleted;
                _access.TraitSaved -= WhenTraitSaved;
                _access.SequenceNumberChanged -= WhenSequenceNumberChanged;
                // Handlers are removed before Dispose, so a Disposed event raised by the old
                // access during a swap does not reach the wrapper's subscribers.
                _access.Dispose();
            }

            _access = mapStorageAccess;

            // Skipping the hook-up for null keeps a cleared wrapper from dereferencing a null
            // access.
            if (_access != null)
            {
                _access.Disposed += WhenDisposed;
                _access.IdentifierDataChanged += WhenIdentifierDataChanged;
                _access.IdentifierDeleted += WhenIdentifierDeleted;
                _access.IdentifierSaved += WhenIdentifierSaved;
                _access.MapInfoUpdated += WhenMapInfoUpdated;
                _access.PlotDeleted += WhenPlotDeleted;
                _access.PlotSaved += WhenPlotSaved;
                _access.QuickNoteChanged += WhenQuickNoteChanged;
                _access.SettingChanged += WhenSettingChanged;
                _access.TemplateChanged += WhenTemplateChanged;
                _access.TraitDataChanged += WhenTraitDataChanged;
                _access.TraitDeleted += WhenTraitDeleted;
                _access.TraitSaved += WhenTraitSaved;
                _access.SequenceNumberChanged += WhenSequenceNumberChanged;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Every forwarder passes the inner sender through unchanged, so handlers see the wrapped
        /// access as sender, not the wrapper.
        /// </summary>
        void WhenDisposed(object sender, EventArgs e)
        {
            Disposed?.Invoke(sender, e);
        }

        void WhenIdentifierDataChanged(object sender, PlotDataChangedEventArgs<IdentifierDataKey> e)
        {
            IdentifierDataChanged?.Invoke(sender, e);
        }

        void WhenIdentifierDeleted(object sender, IdentifierDeletedEventArgs e)
        {
            IdentifierDeleted?.Invoke(sender, e);
        }

        void WhenIdentifierSaved(object sender, IdentifierSavedEventArgs e)
        {
            IdentifierSaved?.Invoke(sender, e);
        }

        void WhenMapInfoUpdated(object sender, MapInfoUpdatedEventArgs e)
        {
            MapInfoUpdated?.Invoke(sender, e);
        }

        void WhenPlotDeleted(object sender, PlotDeletedEventArgs e)
        {
            PlotDeleted?.Invoke(sender, e);
        }

        void WhenPlotSaved(object sender, PlotSavedEventArgs e)
        {
            PlotSaved?.Invoke(sender, e);
        }

        void WhenQuickNoteChanged(object sender, QuickNoteChangedEventArgs e)
        {
            QuickNoteChanged?.Invoke(sender, e);
        }

        void WhenSettingChanged(object sender, SettingChangedEventArgs e)
        {
            SettingChanged?.Invoke(sender, e);
        }

        void WhenTemplateChanged(object sender, TemplateChangedEventArgs e)
        {
            TemplateChanged?.Invoke(sender, e);
        }

        void WhenTraitDataChanged(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {
            TraitDataChanged?.Invoke(sender, e);
        }

        void WhenTraitDeleted(object sender, TraitDeletedEventArgs e)
        {
            TraitDeleted?.Invoke(sender, e);
        }

        void WhenTraitSaved(object sender, TraitSavedEventArgs e)
        {
            TraitSaved?.Invoke(sender, e);
        }

        void WhenSequenceNumberChanged(object sender, SequenceNumberChangedEventArgs e)
        {
            SequenceNumberChanged?.Invoke(sender, e);
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Setting the field to null makes a second call do nothing and lets LoadMapAccess attach a
        /// new access later. The wrapper's own subscribers are not removed, and because handlers
        /// are detached first, this Dispose does not pass on the inner Disposed event.
        /// </summary>
        public void Dispose()
        {
            if (_access != null)
            {
                _access.Disposed -= WhenDisposed;
                _access.IdentifierDataChanged -= WhenIdentifierDataChanged;
                _access.IdentifierDeleted -= WhenIdentifierDeleted;
                _access.IdentifierSaved -= WhenIdentifierSaved;
                _access.MapInfoUpdated -= WhenMapInfoUpdated;
                _access.PlotDeleted -= WhenPlotDeleted;
                _access.PlotSaved -= WhenPlotSaved;
                _access.QuickNoteChanged -= WhenQuickNoteChanged;
                _access.SettingChanged -= WhenSettingChanged;
                _access.TemplateChanged -= WhenTemplateChanged;
                _access.TraitDataChanged -= WhenTraitDataChanged;
                _access.TraitDeleted -= WhenTraitDeleted;
                _access.TraitSaved -= WhenTraitSaved;
                _access.SequenceNumberChanged -= WhenSequenceNumberChanged;
                _access.Dispose();
                _access = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the key of the changed data; the wrapper uses it with IdentifierDataKey and
    /// TraitDataKey.
    /// </summary>
    public class PlotDataChangedEventArgs<T> : AsyncEventArgs
    {
        public PlotDataChangedEventArgs(T dataKey)
        {
            DataKey = dataKey;
        }

        public T DataKey { get; private set; }
    }

    public class SettingChangedEventArgs : AsyncEventArgs
    {
        public SettingChangedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Derives from EventArgs rather than AsyncEventArgs, and Key has a public setter, so a handler
    /// can replace it after construction.
    /// </summary>
    public class TraitDataDeletedEventArgs : EventArgs
    {
        public TraitDataDeletedEventArgs(TraitDataKey key)
        {
            Key = key;
        }

        public TraitDataKey Key { get; set; }
    }
}
