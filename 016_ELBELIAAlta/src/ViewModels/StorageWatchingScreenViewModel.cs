#pragma warning disable CA1816

using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// A <see cref="ScreenViewModel{T}"/> which listens for events from a <see cref="IMapStorageAccess"/>.
    /// </summary>
    /// <typeparam name="T">The type of data to be expected in the message.</typeparam>
    public class StorageWatchingScreenViewModel<T> : ScreenViewModel<T>
        where T : class, IScreenChangeMessage
    {
        /// <summary>
        /// Creates a new <see cref="StorageWatchingScreenViewModel{T}"/> using an <see cref="ILogger"/>.
        /// </summary>
        /// <param name="storageAccess">The <see cref="IMapStorageAccess"/> to listen for events from.</param>
        /// <param name="logger">An <see cref="ILogger"/> for the ViewModel to use.</param>
        ///
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="storageAccess"/> is <see langword="null"/>.</para>
        /// </exception>
        public StorageWatchingScreenViewModel(IMapStorageAccess storageAccess, ILogger logger)
            : base(logger)
        {
            // The null check runs before any subscription, so a null storage access throws before
            // anything is attached and there is nothing to detach.
            StorageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));

            // Each handler attached here is detached in Dispose. Adding an event in one
            // constructor means adding it to the other constructor and to Dispose too, or the
            // storage access keeps this view model alive and calls into it after disposal.
            StorageAccess.TraitDataChanged += OnTraitDataChangedHandler;
            StorageAccess.IdentifierDataChanged += OnIdentifierDataChangedHandler;
            StorageAccess.QuickNoteChanged += OnQuickNoteChangedHandler;
            StorageAccess.TemplateChanged += OnTemplateChangedHandler;
            StorageAccess.MapInfoUpdated += OnMapInfoUpdatedHandler;
            StorageAccess.SettingChanged += OnSettingChangedHandler;
            StorageAccess.SequenceNumberChanged += OnSequenceNumberChangedHandler;
        }

        /// <summary>
        /// Creates a new <see cref="StorageWatchingScreenViewModel{T}"/> using an <see cref="ILoggerFactory"/>.
        /// </summary>
        /// <param name="storageAccess">The <see cref="IMapStorageAccess"/> to listen for events from.</param>
        /// <param name="logger">An <see cref="ILoggerFactory"/> for the ViewModel to use.</param>
        ///
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="storageAccess"/> is <see langword="null"/>.</para>
        /// </exception>
        public StorageWatchingScreenViewModel(IMapStorageAccess storageAccess, ILoggerFactory logger)
            : base(logger)
        {
            // Same null check as the ILogger constructor, done before subscribing.
            StorageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));

            // The same seven subscriptions as the ILogger constructor. The two lists must stay
            // identical so that Dispose removes exactly what was added.
            StorageAccess.TraitDataChanged += OnTraitDataChangedHandler;
            StorageAccess.IdentifierDataChanged += OnIdentifierDataChangedHandler;
            StorageAccess.QuickNoteChanged += OnQuickNoteChangedHandler;
            StorageAccess.TemplateChanged += OnTemplateChangedHandler;
            StorageAccess.MapInfoUpdated += OnMapInfoUpdatedHandler;
            StorageAccess.SettingChanged += OnSettingChangedHandler;
            StorageAccess.SequenceNumberChanged += OnSequenceNumberChangedHandler;
        }

        /// <summary>
        /// The <see cref="IMapStorageAccess"/> to listen to events from.
        /// </summary>
        protected IMapStorageAccess StorageAccess { get; }

        /// <summary>
        /// These handlers are async void because the event delegates return void. A fault that
        /// escapes HandleAsync cannot be awaited by the caller that raised the event.
        /// </summary>
        private async void OnSettingChangedHandler(object? sender, SettingChangedEventArgs e)
        {
            // The virtual hook runs inside the event args' HandleAsync, so whatever that wrapper
            // does around the callback applies to every override. ConfigureAwait(false) lets the
            // rest of the handler continue off the UI thread.
            await e.HandleAsync(
                async () => await OnSettingChanged(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        private async void OnMapInfoUpdatedHandler(object? sender, MapInfoUpdatedEventArgs e)
        {
            await e.HandleAsync(
                async () => await OnMapInfoUpdated(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        private async void OnTemplateChangedHandler(object? sender, TemplateChangedEventArgs e)
        {
            await e.HandleAsync(
                async () => await OnTemplateChanged(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        private async void OnQuickNoteChangedHandler(object? sender, QuickNoteChangedEventArgs e)
        {
            await e.HandleAsync(
                async () => await OnQuickNoteChanged(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        private async void OnIdentifierDataChangedHandler(object? sender, PlotDataChangedEventArgs<IdentifierDataKey> e)
        {
            await e.HandleAsync(
                async () => await OnIdentifierDataChanged(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        private async void OnTraitDataChangedHandler(object? sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {
            await e.HandleAsync(
                async () => await OnTraitDataChanged(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The base disposal runs before the handlers are detached. An event raised between the
            // two steps can still reach the hooks of a disposed view model.
            base.Dispose(disposing);

            // Removing a handler that was never added is a no-op for C# delegates, so a repeated
            // Dispose call does not throw here.
            StorageAccess.TraitDataChanged -= OnTraitDataChangedHandler;
            StorageAccess.IdentifierDataChanged -= OnIdentifierDataChangedHandler;
            StorageAccess.QuickNoteChanged -= OnQuickNoteChangedHandler;
            StorageAccess.TemplateChanged -= OnTemplateChangedHandler;
            StorageAccess.MapInfoUpdated -= OnMapInfoUpdatedHandler;
            StorageAccess.SettingChanged -= OnSettingChangedHandler;
            StorageAccess.SequenceNumberChanged -= OnSequenceNumberChangedHandler;
        }

        /// <summary>
        /// Unlike the other handlers, this event has no counterpart in StorageWatchingViewModel.
        /// Only screen view models react to sequence number changes.
        /// </summary>
        private async void OnSequenceNumberChangedHandler(object? sender, SequenceNumberChangedEventArgs e)
        {
            await e.HandleAsync(
                async () => await OnSequenceNumberChanged(e).ConfigureAwait(false))
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Called when the current sequence number has changed.
        /// </summary>
        protected virtual Task OnSequenceNumberChanged(SequenceNumberChangedEventArgs e)
        {
            // The default does nothing. Overrides do not need to call the base method.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the specified identifier data has changed.
        /// </summary>
        protected virtual Task OnIdentifierDataChanged(PlotDataChangedEventArgs<IdentifierDataKey> e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the specified map info has changed.
        /// </summary>
        protected virtual Task OnMapInfoUpdated(MapInfoUpdatedEventArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the quick note for the specified plot has changed.
        /// </summary>
        protected virtual Task OnQuickNoteChanged(QuickNoteChangedEventArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the specified setting has changed.
        /// </summary>
        protected virtual Task OnSettingChanged(SettingChangedEventArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the template has changed.
        /// </summary>
        protected virtual Task OnTemplateChanged(TemplateChangedEventArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when the specified trait data has changed.
        /// </summary>
        protected virtual Task OnTraitDataChanged(PlotDataChangedEventArgs<TraitDataKey> e)
        {
            return Task.CompletedTask;
        }
    }
}
