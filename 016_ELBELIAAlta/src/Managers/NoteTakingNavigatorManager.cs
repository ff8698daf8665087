/*
 * Keeps one long-lived navigator object that the rest of the app can subscribe to, while the real
 * note-taking navigator behind it is swapped in and out. ActivateNavigator loads a navigator into
 * the wrapper, which moves its event subscriptions onto it. It then reads the saved collection
 * order from cached storage, falling back to ByTrait when the setting is blank, applies that order
 * and raises NavigatorChanged. When the loaded navigator reports an order change, the wrapper
 * re-raises it and the manager writes the current order to storage. Deactivation, on Dispose or
 * when the Harvest view context is cleaned, falls back to a navigator that does nothing.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices;
using DorneBex.Core;
using DorneBex.Mvvm;
using AsyncEventArgs = System.AsyncEventArgs;

namespace ELBELIA.Alta.Managers;

[Injectable(InjectAs.Singleton)]
[Injectable<INoteTakingNavigatorActivator>(InjectAs.ForwardSingleton)]
public sealed class NoteTakingNavigatorManager : IDisposable, INoteTakingNavigatorActivator
{
    /// <summary>
    /// Created once and never replaced, so handlers attached to its events stay attached across
    /// every ActivateNavigator and DeactivateNavigator call.
    /// </summary>
    private readonly NoteTakingNavigatorWrapper _navigatorWrapper;
    private readonly IMapStorageAccess _mapStorageAccess;

    public NoteTakingNavigatorManager(IMapStorageAccess mapStorageAccess)
    {
        _mapStorageAccess = mapStorageAccess
            ?? throw new ArgumentNullException(nameof(mapStorageAccess));

        _navigatorWrapper = new NoteTakingNavigatorWrapper();
        _navigatorWrapper.CollectionOrderChanged += WhenCollectionOrderChanges;

        // ViewContextHub is reached statically, so this subscription keeps the manager referenced
        // until Dispose removes it.
        ViewContextHub.ViewContextCleaned += WhenViewContextMessageIsReceived;
    }

    public event EventHandler? NavigatorChanged;

    /// <summary>
    /// Hands out the wrapper, not the loaded navigator, so callers never need to resubscribe after
    /// the inner navigator is swapped.
    /// </summary>
    public INoteTakingNavigator NoteTakingNavigator => _navigatorWrapper;

    public void Dispose()
    {
        // Detaches the inner navigator's handlers before the manager drops its own subscriptions.
        DeactivateNavigator();

        _navigatorWrapper.CollectionOrderChanged -= WhenCollectionOrderChanges;

        ViewContextHub.ViewContextCleaned -= WhenViewContextMessageIsReceived;
    }

    public async Task ActivateNavigator(INoteTakingNavigator navigator)
    {
        if (navigator == null)
        {
            throw new ArgumentNullException(nameof(navigator));
        }

        // Loaded before the order is read so that ChangeCollectionOrder below reaches the new
        // navigator rather than the no-op one.
        _navigatorWrapper.LoadNoteTakingNavigator(navigator);

        // A blank or whitespace setting yields ByTrait. Any other string goes through Enum.Parse,
        // which throws for text that names no member, and by then the navigator is already loaded.
        var savedOrder = await _mapStorageAccess.CachedStorage.GetSetting(
            ReservedSettings.CollectionOrder,
            (s) => (!string.IsNullOrWhiteSpace(s) ? (NoteTakingCollectionOrder)Enum.Parse(typeof(NoteTakingCollectionOrder), s) : NoteTakingCollectionOrder.ByTrait))
            .ConfigureAwait(false);

        // If the navigator raises CollectionOrderChanged in response, that event flows through the
        // wrapper to WhenCollectionOrderChanges and the restored value is saved back.
        await _navigatorWrapper.ChangeCollectionOrder(savedOrder).ConfigureAwait(false);

        // Raised only after the saved order is applied, so listeners see the restored order.
        NavigatorChanged?.Invoke(this, EventArgs.Empty);
    }

    public void DeactivateNavigator()
    {
        _navigatorWrapper.DeactivateNavigator();
    }

    /// <summary>
    /// The order is read from the wrapper when the save runs, that is from whichever navigator is
    /// loaded then, and stored by its enum name so Enum.Parse in ActivateNavigator can read it
    /// back. The write goes to Storage, while the read in ActivateNavigator uses CachedStorage.
    /// </summary>
    private async void WhenCollectionOrderChanges(object? sender, AsyncEventArgs e)
    {
        await e.HandleAsync(async () =>
        {
            await _mapStorageAccess.Storage.SaveSetting(
                ReservedSettings.CollectionOrder,
                _navigatorWrapper.NoteTakingCollectionOrder.ToString())
                .ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    private void WhenViewContextMessageIsReceived(object? sender, ViewContextCleanEventArgs e)
    {
        // Only the Harvest context deactivates the navigator; every other cleaned context is
        // ignored.
        if (e.Context == MelbevoViewContext.Harvest)
        {
            DeactivateNavigator();
        }
    }

    /// <summary>
    /// Implements INoteTakingNavigator by forwarding each member to the navigator currently held.
    /// It starts on the private no-op navigator and falls back to it, so forwarded calls always
    /// have a target.
    /// </summary>
    internal class NoteTakingNavigatorWrapper : INoteTakingNavigator, IDisposable
    {
        /// <summary>
        /// Sentinel compared by reference in DeactivateNavigator to tell whether a real navigator,
        /// with handlers attached, is loaded.
        /// </summary>
        private readonly NoOpNavigator _noOpNavigator;

        public NoteTakingNavigatorWrapper()
        {
            _noOpNavigator = new NoOpNavigator();
            NoteTakingNavigator = _noOpNavigator;
        }

        public INoteTakingNavigator NoteTakingNavigator { get; private set; }

        public void Dispose()
        {
            DeactivateNavigator();
            NoteTakingNavigator = _noOpNavigator;
        }

        #region forward INoteTakingNavigator Implementation

        /// <summary>
        /// The wrapper's own events. Handlers on them survive navigator swaps, because the When*
        /// methods below re-raise the inner navigator's events through them.
        /// </summary>
        public event EventHandler<AsyncEventArgs>? CollectionOrderChanged;
        public event EventHandler<CurrentEditorChangedEventArgs>? CurrentEditorChanged;
        public event EventHandler<AsyncEventArgs>? ReachedEnd;
        public event EventHandler<AsyncEventArgs>? NavigateBackRequested;

        /// <summary>
        /// Each forward reads NoteTakingNavigator at call time. After deactivation, Current and
        /// Previous are null, the Move methods return false and the order reads ByTrait.
        /// </summary>
        public NoteTakingCollectionOrder NoteTakingCollectionOrder => NoteTakingNavigator.NoteTakingCollectionOrder;
        public INoteTakingEditor? Current => NoteTakingNavigator.Current;
        public Task ChangeCollectionOrder(NoteTakingCollectionOrder order) => NoteTakingNavigator.ChangeCollectionOrder(order);
        public INoteTakingEditor? Previous => NoteTakingNavigator.Previous;
        public Task<bool> MoveDown() => NoteTakingNavigator.MoveDown();
        public Task<bool> MoveLeft() => NoteTakingNavigator.MoveLeft();
        public Task MoveNext() => NoteTakingNavigator.MoveNext();
        public Task<bool> MoveRight() => NoteTakingNavigator.MoveRight();
        public Task<bool> MoveUp() => NoteTakingNavigator.MoveUp();
        public void SetCurrent(TraitDataKey currentTraitDataKey) => NoteTakingNavigator.SetCurrent(currentTraitDataKey);
        /// <summary>
        /// While the no-op navigator is held, the setter discards its value and the getter returns
        /// a new empty list on every read, so items added to it are lost.
        /// </summary>
        public System.Collections.Generic.IList<INoteTakingEditor> ValueEditors {
            get => NoteTakingNavigator.ValueEditors;
            set => NoteTakingNavigator.ValueEditors = value;
        }

        #endregion forward INoteTakingNavigator Implementation

        /// <summary>
        /// Repeated calls are harmless: once the no-op navigator is held, nothing is detached and
        /// the field is reset to the same sentinel.
        /// </summary>
        public void DeactivateNavigator()
        {
            if (!ReferenceEquals(NoteTakingNavigator, _noOpNavigator))
            {
                NoteTakingNavigator.CurrentEditorChanged -= WhenCurrentEditorChanges;
                NoteTakingNavigator.CollectionOrderChanged -= WhenCollectionOrderChanges;
                NoteTakingNavigator.ReachedEnd -= WhenReachedEnd;
                NoteTakingNavigator.NavigateBackRequested -= WhenNavigateBackRequested;
            }

            NoteTakingNavigator = _noOpNavigator;
        }

        public void LoadNoteTakingNavigator(INoteTakingNavigator navigator)
        {
            if (navigator == null)
            {
                throw new ArgumentNullException(nameof(navigator));
            }

            // Detaching first means loading the same navigator twice does not subscribe its
            // handlers twice.
            DeactivateNavigator();

            NoteTakingNavigator = navigator;

            NoteTakingNavigator.CurrentEditorChanged += WhenCurrentEditorChanges;
            NoteTakingNavigator.CollectionOrderChanged += WhenCollectionOrderChanges;
            NoteTakingNavigator.ReachedEnd += WhenReachedEnd;
            NoteTakingNavigator.NavigateBackRequested += WhenNavigateBackRequested;
        }

        private async ValueTask OnNavigateBackRequested()
        {
            // Re-raised with the wrapper as sender, as is CollectionOrderChanged; ReachedEnd and
            // CurrentEditorChanged instead pass on the inner navigator's sender.
            await NavigateBackRequested.InvokeAsync(this).ConfigureAwait(false);
        }

        private async void WhenCollectionOrderChanges(object? sender, AsyncEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                await CollectionOrderChanged.InvokeAsync(this).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the same args object through unchanged, so a subscriber calling HandleAsync on it
        /// acts on the args the inner navigator created.
        /// </summary>
        private void WhenCurrentEditorChanges(object? sender, CurrentEditorChangedEventArgs e)
        {
            CurrentEditorChanged?.Invoke(sender, e);
        }

        private async void WhenNavigateBackRequested(object? sender, AsyncEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                await OnNavigateBackRequested().ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        private async void WhenReachedEnd(object? sender, AsyncEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                await ReachedEnd.InvokeAsync(sender).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        private sealed class NoOpNavigator : INoteTakingNavigator
        {
            public INoteTakingEditor? Current => null;

            public NoteTakingCollectionOrder NoteTakingCollectionOrder => NoteTakingCollectionOrder.ByTrait;

            public event EventHandler<AsyncEventArgs>? CollectionOrderChanged
            {
                add
                {
                    // Intentionally does nothing.
                }
                remove
                {
                    // Intentionally does nothing.
                }
            }

            public Task ChangeCollectionOrder(NoteTakingCollectionOrder order)
            {
                return Task.CompletedTask;
            }

            public event EventHandler<CurrentEditorChangedEventArgs>? CurrentEditorChanged
            {
                add
                {
                    // Intentionally does nothing.
                }
                remove
                {
                    // Intentionally does nothing.
                }
            }

            public INoteTakingEditor? Previous => null;

            public Task<bool> MoveDown()
            {
                return Task.FromResult(false);
            }

            public Task<bool> MoveLeft()
            {
                return Task.FromResult(false);
            }

            public Task MoveNext()
            {
                return Task.CompletedTask;
            }

            public Task<bool> MoveRight()
            {
                return Task.FromResult(false);
            }

            public Task<bool> MoveUp()
            {
                return Task.FromResult(false);
            }

            public event EventHandler<AsyncEventArgs>? NavigateBackRequested
            {
                add
                {
                    // Intentionally does nothing.
                }
                remove
                {
                    // Intentionally does nothing.
                }
            }

            public event EventHandler<AsyncEventArgs>? ReachedEnd
            {
                add
                {
                    // Intentionally does nothing.
                }
                remove
                {
                    // Intentionally does nothing.
                }
            }

            public void SetCurrent(TraitDataKey currentTraitDataKey)
            {// Intentionally does nothing.
            }

            public System.Collections.Generic.IList<INoteTakingEditor> ValueEditors
            {
                // Returns a new empty list on each read, so nothing is shared or retained between
                // reads.
                get => new System.Collections.Generic.List<INoteTakingEditor>();
                set
                {
                    // Intentionally does nothing.
                }
            }
        }
    }
}
