using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// A <see cref="ViewModelBase"/> that listens for events from a <see cref="IMapStorageAccess"/>.
    /// </summary>
    public class StorageWatchingViewModel : ViewModelBase
    {
        /// <summary>
        /// Creates a new <see cref="StorageWatchingViewModel"/> using an <see cref="ILogger{TCategoryName}"/>.
        /// </summary>
        /// <param name="storageAccess">The <see cref="IMapStorageAccess"/> to listen for events from.</param>
        /// <param name="logger">An <see cref="ILogger"/> for the ViewModel to use.</param>
        ///
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="storageAccess"/> is <see langword="null"/>.</para>
        /// </exception>
        public StorageWatchingViewModel(IMapStorageAccess storageAccess,
                                        ILogger<StorageWatchingViewModel> logger) : base(logger)
        {
            // The storage access is checked for null before any subscription, so a failed
            // construction leaves no handler attached.
            StorageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));

            // The virtual hooks are subscribed directly. An override therefore runs synchronously
            // on whatever thread raises the event, with no HandleAsync wrapper like the screen
            // variant has.
            StorageAccess.TraitDataChanged += OnTraitDataChanged;
            StorageAccess.IdentifierDataChanged += OnIdentifierDataChanged;
            StorageAccess.QuickNoteChanged += OnQuickNoteChanged;
            StorageAccess.TemplateChanged += OnTemplateChanged;
            StorageAccess.MapInfoUpdated += OnMapInfoUpdated;
            StorageAccess.SettingChanged += OnSettingChanged;
        }

        /// <summary>
        /// Creates a new <see cref="StorageWatchingViewModel"/> using an <see cref="ILoggerFactory"/>.
        /// </summary>
        /// <param name="storageAccess">The <see cref="IMapStorageAccess"/> to listen for events from.</param>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory"/> for the ViewModel to use.</param>
        ///
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="storageAccess"/> is <see langword="null"/>.</para>
        /// </exception>
        public StorageWatchingViewModel(IMapStorageAccess storageAccess,
                                        ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // Same null check as the typed-logger constructor, done before subscribing.
            StorageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));

            // Six events are subscribed here; SequenceNumberChanged is not. The list must match
            // the other constructor and Dispose.
            StorageAccess.TraitDataChanged += OnTraitDataChanged;
            StorageAccess.IdentifierDataChanged += OnIdentifierDataChanged;
            StorageAccess.QuickNoteChanged += OnQuickNoteChanged;
            StorageAccess.TemplateChanged += OnTemplateChanged;
            StorageAccess.MapInfoUpdated += OnMapInfoUpdated;
            StorageAccess.SettingChanged += OnSettingChanged;
        }

        /// <summary>
        /// The <see cref="IMapStorageAccess"/> to listen to events from.
        /// </summary>
        protected IMapStorageAccess StorageAccess { get; }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The base disposal runs first, so events raised before the handlers below are
            // detached still reach the overrides.
            base.Dispose(disposing);

            // Detaching releases the storage access's reference to this view model. Each
            // subscription in the constructors needs a matching removal here.
            StorageAccess.TraitDataChanged -= OnTraitDataChanged;
            StorageAccess.IdentifierDataChanged -= OnIdentifierDataChanged;
            StorageAccess.QuickNoteChanged -= OnQuickNoteChanged;
            StorageAccess.TemplateChanged -= OnTemplateChanged;
            StorageAccess.MapInfoUpdated -= OnMapInfoUpdated;
            StorageAccess.SettingChanged -= OnSettingChanged;
        }

        /// <summary>
        /// Called when the specified identifier data has changed.
        /// </summary>
        protected virtual void OnIdentifierDataChanged(object? sender,
                                                       PlotDataChangedEventArgs<IdentifierDataKey> e) { }

        /// <summary>
        /// Called when the specified map info has changed.
        /// </summary>
        protected virtual void OnMapInfoUpdated(object? sender,
                                                MapInfoUpdatedEventArgs e) { }

        /// <summary>
        /// Called when the quick note for the specified plot has changed.
        /// </summary>
        protected virtual void OnQuickNoteChanged(object? sender,
                                                  QuickNoteChangedEventArgs e) { }

        /// <summary>
        /// Called when the specified setting has changed.
        /// </summary>
        protected virtual void OnSettingChanged(object? sender,
                                                SettingChangedEventArgs e) { }

        /// <summary>
        /// Called when the template has changed.
        /// </summary>
        protected virtual void OnTemplateChanged(object? sender,
                                                 TemplateChangedEventArgs e) { }

        /// <summary>
        /// Called when the specified trait data has changed.
        /// </summary>
        protected virtual void OnTraitDataChanged(object? sender,
                                                  PlotDataChangedEventArgs<TraitDataKey> e) { }
    }
}
