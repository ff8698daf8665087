//____FILE_SEP____ SynchronizationStatusViewModel.cs
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DotNext.Collections.Generic;
using DynamicData;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.System;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class SynchronizationStatusViewModel : ViewModelBase
{
    public sealed partial class SynchronizationSessionViewModel : ViewModelBase, IProgressNotifier
    {
        /// <summary>
        /// The session this row wraps; the Cancel command calls its Cancel method once the user
        /// chooses Yes.
        /// </summary>
        private readonly ISynchronizationSession _session;

        [ObservableProperty]
        private Progress _progress;

        [ObservableProperty]
        private string _status;

        /// <summary>
        /// Fixed to CancellationToken.None, so no caller reading this token through the notifier
        /// ever sees cancellation requested.
        /// </summary>
        public CancellationToken CancellationToken { get; } = CancellationToken.None;

        /// <summary>
        /// Copied from the session once and used as the key of the parent's cache, so one project
        /// maps to at most one row.
        /// </summary>
        public MapProjectIdentifier MapProjectIdentifier { get; }

        public SynchronizationSessionViewModel(ISynchronizationSession session, ILogger<SynchronizationSessionViewModel> logger)
            : base(logger)
        {
            _session = session ?? throw new ArgumentNullException(
nameof(session));
            MapProjectIdentifier = session.MapProjectIdentifier;
            // Registers this view model as the session's progress notifier; the registration is
            // disposed together with this view model.
            session.AttachProgressNotifier(this).DisposeWith(this);
            // Starts indeterminate with an empty status until the session first calls
            // UpdateProgress or UpdateStatus.
            Progress = Progress.Indeterminate;
            Status = string.Empty;
        }

        public void UpdateProgress(Progress progress)
        {
            Progress = progress;
        }

        public void UpdateStatus(string status)
        {
            Status = status;
        }

        /// <summary>
        /// The toolkit generates a CancelCommand property from this method; it asks for
        /// confirmation first. Yes runs the session's Cancel and No does nothing.
        /// </summary>
        [RelayCommand]
        private async Task Cancel()
        {
            BlockingUserNotification notification = await BlockingUserNotification.Show(Resource.SynchronizationSessionViewModel_Would_you_like_to_stop_synchronization_, string.Empty, NotificationSeverity.Info, NotificationPriority.High,
                new NotificationAction[2]
                {
                    NotificationAction.ForAction(_session.Cancel, Resource.Yes),
                    NotificationAction.NoOp(Resource.No)
                });
            // The first await only shows the notification; awaiting it again keeps the command
            // running until the notification completes.
            await notification;
        }
    }

    private readonly ILoggerFactory _loggerFactory;

    private readonly ISynchronizationController _synchronizationController;

    private readonly ReadOnlyObservableCollection<SynchronizationSessionViewModel> _synchronizationSessions;

    /// <summary>
    /// Keyed by MapProjectIdentifier, so AddOrUpdate with a project already present replaces the
    /// old row instead of adding a second one.
    /// </summary>
    private readonly SourceCache<SynchronizationSessionViewModel, MapProjectIdentifier> _synchronizationSessionsSource;

    /// <summary>
    /// Changing this also raises a change for StatusText, whose text depends on it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor("StatusText")]
    private bool _syncInProgress;

    [ObservableProperty]
    private bool _allowSelection;

    public string StatusText
    {
        get
        {
            if (!SyncInProgress)
            {
                return Resource.No_active_synchronization;
            }
            return Resource.Synchronization_in_progress;
        }
    }

    public ReadOnlyObservableCollection<SynchronizationSessionViewModel> Sessions => _synchronizationSessions;

    public SynchronizationStatusViewModel(ISynchronizationController synchronizationController, IViewNavigation viewNavigation, IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _synchronizationController = synchronizationController ?? throw new ArgumentNullException(
nameof(synchronizationController));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(
nameof(loggerFactory));
        // The cache is disposed with this view model; the key selector reads the identifier
        // captured when each row was built.
        _synchronizationSessionsSource = new SourceCache<SynchronizationSessionViewModel, MapProjectIdentifier>((SynchronizationSessionViewModel s) => s.MapProjectIdentifier).DisposeWith(this);
        // DisposeMany disposes rows when they are removed or replaced, or when the subscription
        // ends. Changes then pass through ObserveOnUI with the dispatcher before Bind fills the
        // read-only Sessions collection.
        _synchronizationSessionsSource.Connect().DisposeMany().ObserveOnUI(dispatcher).Bind(out _synchronizationSessions)
            .Subscribe()
            .DisposeWith(this);
        // Follows the cache size: two rows give true, and removing both gives a count of 0 and
        // false.
        _synchronizationSessionsSource.CountChanged.Subscribe(delegate(int count)
        {
            SyncInProgress = count > 0;
        }).DisposeWith(this);
        // Each started session becomes a new row view model with its own logger and is added or
        // swapped in by project.
        Observable.FromEventPattern<EventHandler<SynchronizationSessionEventArgs>, SynchronizationSessionEventArgs>(delegate(EventHandler<SynchronizationSessionEventArgs> handler)
        {
            _synchronizationController.SynchronizationSessionStarted += handler;
        }, delegate(EventHandler<SynchronizationSessionEventArgs> handler)
        {
            _synchronizationController.SynchronizationSessionStarted -= handler;
        }).Select((EventPattern<SynchronizationSessionEventArgs> e) => e.EventArgs.Session).Select((ISynchronizationSession session) => new SynchronizationSessionViewModel(session, loggerFactory.CreateLogger<SynchronizationSessionViewModel>()))
            .Subscribe(delegate(SynchronizationSessionViewModel sessionViewModel)
            {
                _synchronizationSessionsSource.AddOrUpdate(sessionViewModel);
            })
            .DisposeWith(this);
        // A completed session is removed by project identifier; DisposeMany then disposes its row,
        // which ends its progress registration.
        Observable.FromEventPattern<EventHandler<SynchronizationSessionEventArgs>, SynchronizationSessionEventArgs>(delegate(EventHandler<SynchronizationSessionEventArgs> handler)
        {
            _synchronizationController.SynchronizationSessionCompleted += handler;
        }, delegate(EventHandler<SynchronizationSessionEventArgs> handler)
        {
            _synchronizationController.SynchronizationSessionCompleted -= handler;
        }).Select((EventPattern<SynchronizationSessionEventArgs> e) => e.EventArgs.Session).Subscribe(delegate(ISynchronizationSession session)
        {
            _synchronizationSessionsSource.Remove(session.MapProjectIdentifier);
        })
            .DisposeWith(this);
        // Rows can be selected only while no dialog is showing.
        viewNavigation.ObserveIsDialogShowing().Subscribe(delegate(bool isDialogShowing)
        {
            AllowSelection = !isDialogShowing;
        }).DisposeWith(this);
        WeakReferenceMessenger.Default.RegisterSafe<ShutdownMessage>(this, WhenShutdown);
        // On disposal, every messenger registration held by this recipient is removed.
        Disposable.Create(delegate
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }).DisposeWith(this);
    }

    /// <summary>
    /// With no sessions running it returns without handling the message. Otherwise it handles the
    /// shutdown by showing a progress message, which stays open until every session has been dealt
    /// with.
    /// </summary>
    private async void WhenShutdown(object? recipient, ShutdownMessage message)
    {
        if (_synchronizationController.SynchronizationSessions.Count < 1)
        {
            return;
        }
        await message.HandleAsync(async Task () =>
        {
            await using IAsyncDisposable progressMessage = await ProgressMessage.ShowAsync(Resource.SynchronizationStatusViewModel_Cancelling_data_synchronization);
            await _synchronizationController.SynchronizationSessions.ForEachAsync(async ValueTask (ISynchronizationSession s, CancellationToken _) =>
            {
                await s.Cancel();
                // For each session, Cancel is awaited before the wait starts. The wait gives up
                // after five seconds, counted from when the token source is created right after
                // Cancel returns.
                await s.WaitForCompletion(new CancellationTokenSource(TimeSpan.FromSeconds(5.0)).Token);
            });
        }).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Seeds rows for sessions that were already running before this view model subscribed to the
    /// start event. A project that already has a row gets a new view model, and the replaced one is
    /// disposed.
    /// </summary>
    public Task OnAppeared()
    {
        foreach (ISynchronizationSession synchronizationSession in _synchronizationController.SynchronizationSessions)
        {
            _synchronizationSessionsSource.AddOrUpdate(new SynchronizationSessionViewModel(synchronizationSession, _loggerFactory.CreateLogger<SynchronizationSessionViewModel>()));
        }
        return Task.CompletedTask;
    }
}
