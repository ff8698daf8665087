/*
 * Manages map projects for the app: it lists, creates, opens, activates and deletes them, and runs
 * the cloud actions (download, sync, leave, manage users, move to cloud). Opened storages are
 * shared per project identifier through a reference-counted tracker. Callers get proxies, and
 * disposing a proxy releases that reference instead of closing the storage. The single active map
 * lives in the shared MapAccess wrapper, and ActiveMapChanged fires when it is activated,
 * deactivated or disposed; MapProjectChanged follows project-level mutations. Deletion, leaving
 * and moving to the cloud force-close tracked storages before touching files. ActiveUser follows
 * the account's license state through account and license events.
 */
using System.Collections.Immutable;
using System.IO;
using System.Reactive.Disposables;
using AsyncAwaitBestPractices;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using CommunityToolkit.Mvvm.Messaging;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.DataSync.Abstractions;
using DorneBex.DataSync.Client.DotNetNative;
using DorneBex.DataSync.Model;
using DorneBex.Licensing;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.WebApi.Shared.Models.Enums;
using Microsoft.Extensions.Logging;
using Polly;
using ELBELIA.Alta.Cloud;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices;
using EventArgs = System.EventArgs;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Holds the state of an active map while it is in use by the current frame.
/// </summary>
[Injectable<IMapProjectActionsProvider>(InjectAs.ForwardSingleton)]
[Injectable<IMapProjectManager>(InjectAs.ForwardSingleton)]
[Injectable(InjectAs.Singleton)]
public sealed partial class MapProjectManager : IMapProjectManager, IDisposable, IMapProjectActionsProvider
{
// Specifies what names and icons should be used for the project actions.
    public enum SupportedMapProjectAction
    {
        Download,
        ManageUsers,
        Leave,
        MoveToCloud,
        Sync,
    }
    /// <summary>
    /// The dictionary is rebuilt on every read, so each lookup in GetActionsForMapProject builds
    /// all five entries again. The enum keys are distinct, so AddRange cannot hit a duplicate key.
    /// Each entry binds a display name and icon to a private handler on this instance.
    /// </summary>
    public ImmutableDictionary<SupportedMapProjectAction, MapProjectAction> SupportedActions =>
        
        ImmutableDictionary<SupportedMapProjectAction, MapProjectAction>.Empty.AddRange(
        [
        CreateMapProjectAction(SupportedMapProjectAction.Download, Resource.Download, AppIcon.Download, DownloadFromCloud), 
        CreateMapProjectAction(SupportedMapProjectAction.ManageUsers, Resource.ManageUsers, AppIcon.Collection, ManageUsers), 
        CreateMapProjectAction(SupportedMapProjectAction.Leave, Resource.LeaveCloudProject, AppIcon.Delete, LeaveCloudProject),
        CreateMapProjectAction(SupportedMapProjectAction.MoveToCloud, Resource.MoveToCloud, AppIcon.UploadCloud, MoveToCloud), 
        CreateMapProjectAction(SupportedMapProjectAction.Sync, Resource.Sync, AppIcon.Refresh, Sync)
        ]);

        // for SafeDelete
        private static readonly ResiliencePipeline SafeDeletePipeline = new ResiliencePipelineBuilder().AddRetry(new ()
        {
            Delay = TimeSpan.FromMilliseconds(200),
            MaxRetryAttempts = 10,
            ShouldHandle = new PredicateBuilder().Handle<IOException>()
        }).Build();

    private readonly IAccountManager _accountManager;
    private readonly IApplication _application;
    private readonly ICloudProjectManager _cloudProjectManager;
    /// <summary>
    /// Built in the constructor rather than injected, so this manager owns the listing, lookup and
    /// removal of system map entries.
    /// </summary>
    private readonly HybridSystemStorage _fullSystemStorage;
    private readonly ILogger<MapProjectManager> _logger;
    private readonly IMapProjectImportService _mapProjectImportService;
    /// <summary>
    /// Lazy, so the synchronization controller is resolved only when a sync actually starts, from
    /// CreateNewMap or a sync prompt.
    /// </summary>
    private readonly Lazy<ISynchronizationController> _synchronizationController;
    private readonly IMelbevoPathsProvider _melbevoPathsProvider;
    private readonly IProjectRegistry _projectRegistry;
    private readonly SQLiteMapFactory _sqliteMapFactory;
    /// <summary>
    /// Shared by every open path. OpenMapProject, ActivateMap and DeleteSubMap obtain storage
    /// through it, and deletion and cloud moves force-close entries in it.
    /// </summary>
    private readonly StorageInstanceTracker _storageInstanceTracker = new();


    /// <summary>
    /// All collaborators except the token provider and settings are null-checked here; those two
    /// are passed straight into the storage and factory objects built below.
    /// </summary>
    public MapProjectManager(
        IAccountManager accountManager,
        IAuthorizationTokenProvider authorizationTokenProvider,
        IProjectRegistry projectRegistry,
        ICloudMapProjectManager cloudProjectManager,
        IMapProjectImportService mapProjectImportService,
        Lazy<ISynchronizationController> synchronizationController,
        IApplication application,
        ISettings settings,
        IMelbevoPathsProvider melbevoPathsProvider,
        IMelbevoAnalytics analytics,
        ILoggerFactory loggerFactory)
    {

        ArgumentNullException.ThrowIfNull(analytics);
        // The logger factory is used immediately to create the logger and the storage factories,
        // so a null check must come first.
        ArgumentNullException.ThrowIfNull(loggerFactory);
        _application =
            application ?? throw new ArgumentNullException(nameof(application));
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
        _projectRegistry = projectRegistry ?? throw new ArgumentNullException(nameof(projectRegistry));
        _cloudProjectManager =
            cloudProjectManager ?? throw new ArgumentNullException(nameof(cloudProjectManager));
        _mapProjectImportService = mapProjectImportService ?? throw new ArgumentNullException(nameof(mapProjectImportService));
        _synchronizationController = synchronizationController ??
                                     throw new ArgumentNullException(nameof(synchronizationController));
        _melbevoPathsProvider = melbevoPathsProvider ?? throw new ArgumentNullException(nameof(melbevoPathsProvider));
        _logger = loggerFactory.CreateLogger<MapProjectManager>();

        _fullSystemStorage = new HybridSystemStorage(projectRegistry, authorizationTokenProvider, settings, melbevoPathsProvider,
            loggerFactory);
        _sqliteMapFactory = new SQLiteMapFactory(projectRegistry, loggerFactory);
        DataSyncMapFactory = new SynchronizableMapStorageFactory(accountManager, authorizationTokenProvider,
            cloudProjectManager, projectRegistry, loggerFactory);
        MapAccess = new MapStorageAccessWrapper();

        // Subscribes to a static hub, so this singleton hears every view-context cleanup and
        // filters for the harvest context in the handler.
        ViewContextHub.ViewContextCleaned += WhenViewContextIsCleaned;

        // The initial user needs only an active account, while later updates in UpdateActiveUser
        // require a valid selected license, so the two criteria can differ until the first account
        // or license event.
        ActiveUser = accountManager.ActiveAccount?.IsActive == true ? accountManager.ActiveAccount : null;
        accountManager.ActiveAccountChanged += WhenActiveUserAccountChanged;
        accountManager.PrimaryLicenseManager.SelectedLicenseChanged += WhenSelectedLicenseChanged;
    }

    public SynchronizableMapStorageFactory DataSyncMapFactory { get; }

    public MapStorageAccessWrapper MapAccess { get; }


    /// <summary>
    /// Chooses the actions shown for a project from its registry entry. For example, a non-local
    /// entry that is not a CloudStorageInfo, where the user has cloud access and all permissions,
    /// yields [ManageUsers, Sync].
    /// </summary>
    public async Task<IReadOnlyList<MapProjectAction>> GetActionsForMapProject(MapProjectIdentifier mapProjectIdentifier)
    {
        ArgumentNullException.ThrowIfNull(mapProjectIdentifier);
        // Legacy map projects do not have actions
        if (mapProjectIdentifier.TryGetLegacyFilePath(out _))
        {
            // Projects addressed by a legacy file path never get actions and are not looked up in
            // the registry.
            return [];
        }

        var projectInfo = await _projectRegistry.FindProject(mapProjectIdentifier).ConfigureAwait(false);
        if (projectInfo == null)
        {
            // A non-legacy identifier that the registry does not know is treated as a caller
            // error.
            throw new ArgumentException("The storage info for the specified map project could not be found",
                nameof(mapProjectIdentifier));
        }
        List<MapProjectAction> supportedActions = [];

        var hasCloudAccess = _accountManager.ActiveAccount.HasCloudAccess();
        // Local projects can only be moved to the cloud, and only when the active account has
        // cloud access.
        if (projectInfo.IsLocal)
        {
            if (hasCloudAccess)
            {
                supportedActions.Add(SupportedActions[SupportedMapProjectAction.MoveToCloud]);
            }
        }
        else if (projectInfo is CloudStorageInfo)
        {
            supportedActions.Add(SupportedActions[SupportedMapProjectAction.Download]);
            // Download is always offered for a cloud entry. Leave is added for any role other than
            // Owner.
            if (projectInfo.GetUserRole(_projectRegistry) is not Role.Owner)
            {
                supportedActions.Add(SupportedActions[SupportedMapProjectAction.Leave]);
            }
        }
        else
        {
            // Any other entry always gets Sync. ManageUsers additionally needs cloud access and
            // the full permission set.
            if (hasCloudAccess && projectInfo.UserHasPermission(Permissions.All, _projectRegistry))
            {
                supportedActions.Add(SupportedActions[SupportedMapProjectAction.ManageUsers]);
            }
            supportedActions.Add(SupportedActions[SupportedMapProjectAction.Sync]);
        }

        return supportedActions;
    }

    /// <inheritdoc/>
    public UserAccount ActiveUser { get; private set; }

    /// <inheritdoc/>
    public event EventHandler<AsyncEventArgs> ActiveUserChanged;

    /// <inheritdoc/>
    public Task DeactivateMap()
    {
        // Logs only when something is loaded. The clear and the ActiveMapChanged notification
        // happen even when no map is active.
        if (MapAccess is { IsLoaded: true, MapContext: not null })
        {
            _logger.LogInformation("Deactivating map {@MapContext}", MapAccess.MapContext);
        }

        MapAccess.LoadMapAccess(null);
        return RaiseStorageChanged();
    }

    /// <inheritdoc cref="IMapProjectManager.ActiveMapChanged"/>
    public event EventHandler<AsyncEventArgs> ActiveMapChanged;

    /// <inheritdoc/>
    public async Task<MapProjectIdentifier> CreateNewMap(CreateMapRequest createMapRequest)
    {
        // This token source only backs the progress dialog created below when the caller supplied
        // none.
        using var cancellationTokenSource = new CancellationTokenSource();
        var disposeNotifier = false;
        IProgressNotifier progressNotifier;

        // When the caller gives no notifier, one is shown here, placed into the request copy, and
        // disposed in the finally block. A caller-supplied notifier is left for the caller to
        // dispose.
        if (createMapRequest.ProgressNotifier == null)
        {
            disposeNotifier = true;
            progressNotifier = await ProgressMessage
                .ShowAsync(null, null, true, cancellationTokenSource)
                .ConfigureAwait(false);
            createMapRequest = createMapRequest with {ProgressNotifier = progressNotifier};
        }
        else
        {
            progressNotifier = createMapRequest.ProgressNotifier;
        }

        try
        {
            IProgressNotifier? syncNotifier = null;
            if (createMapRequest is CreateCloudMapRequest)
            {
                // Cloud creation reports progress in two parts. Creating the project fills the
                // first 25% of the bar, and the initial sync fills the remaining 75%.
                var splitter = new ProgressSplitter(progressNotifier);
                var initialNotifier = splitter.Split(0.25);
                syncNotifier = splitter.Split(0.75);
                createMapRequest = createMapRequest with {ProgressNotifier = initialNotifier};
            }

            var mapProjectIdentifier = await DataSyncMapFactory.CreateMap(createMapRequest).ConfigureAwait(false);
            // Local maps return right after creation, and MapProjectChanged is not raised on this
            // path.
            if (createMapRequest is not CreateCloudMapRequest)
            {
                return mapProjectIdentifier;
            }

            progressNotifier.UpdateStatus(Resource.SynchronizationController_Synchronizing_with_cloud);
            // A new cloud map is synced both ways and awaited to completion before it is
            // announced. CancellationToken.None means the wait itself cannot be cancelled from
            // here.
            var session = await _synchronizationController.Value.Synchronize(
                    mapProjectIdentifier,
                    CloudSyncDirection.Bidirectional)
                .ConfigureAwait(false);
            using var syncScope =
                session.AttachProgressNotifier(syncNotifier ??
                                               MapProgressContext.GetProgressContext() ??
                                               new NoOpProgressNotifier());

            await session.WaitForCompletion(CancellationToken.None).ConfigureAwait(false);
            // Raised only after the sync session finishes, so listeners see the project with its
            // synced data.
            await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
            return mapProjectIdentifier;
        }
        finally
        {
            if (disposeNotifier)
            {
                await progressNotifier.TryDisposeAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The flow depends on where the project lives. Legacy paths go straight to the local delete.
    /// Cloud-backed entries first ask the user what to do with the cloud copy, and every path that
    /// gets past the prompts ends with the local file delete, the system storage removal and
    /// MapProjectChanged.
    /// </summary>
    public async Task DeleteMap(MapProjectIdentifier mapProjectIdentifier)
    {
        ArgumentNullException.ThrowIfNull(mapProjectIdentifier);
        if (mapProjectIdentifier.TryGetLegacyFilePath(out var filePath) == false)
        {
            // The file path is resolved before the storage info, and the lookup failure below
            // throws before anything is deleted.
            filePath = await _projectRegistry.GetProjectFilePath(mapProjectIdentifier).ConfigureAwait(false);
            var storageInfo = await _projectRegistry.FindProject(mapProjectIdentifier).ConfigureAwait(false);
            if (storageInfo == null)
            {
                throw new ArgumentException("The storage info for the specified map project could not be found",
                    nameof(mapProjectIdentifier));
            }

            // Local projects need no prompt. A non-local project without full permissions that is
            // not a CloudStorageInfo also gets no prompt and is only removed locally.
            if (storageInfo.IsLocal == false)
            {
                var hasPermission = storageInfo.UserHasPermission(Permissions.All, _projectRegistry);
                if (hasPermission)
                {
                    if (storageInfo is CloudStorageInfo)
                    {
                        // Choosing Keep in Cloud only skips the cloud delete. The local copy is
                        // still removed below.
                        var option = await PromptForCloudDeletionVerification().ConfigureAwait(false);
                        if (option)
                        {
                            await _cloudProjectManager.DeleteProject(mapProjectIdentifier.Id)
                                .ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        var option = await PromptForDeletionPreference().ConfigureAwait(false); // This may cause a cancellation, which is propagated as an exception
                        if (option)
                        {
                            await _cloudProjectManager.DeleteProject(mapProjectIdentifier.Id)
                                .ConfigureAwait(false);
                        }
                    }
                }
                else if (storageInfo is CloudStorageInfo)
                {
                    // Users without full permissions may only leave. LeaveCloudProject removes the
                    // registry entry, deletes local files and raises its own MapProjectChanged
                    // before the shared tail below runs.
                    var option = await PromptForCloudLeave().ConfigureAwait(false);
                    if (option)
                    {
                        await LeaveCloudProject(mapProjectIdentifier);
                        await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
                    }
                }
            }
        }


        // Open storages are force-closed first, then the files are deleted with IOException
        // retries. The system storage entry is removed only after the files are gone.
        await SafeDeleteProject(mapProjectIdentifier, filePath).ConfigureAwait(false);

        await _fullSystemStorage.DeleteMap(mapProjectIdentifier).ConfigureAwait(false);

        await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
    }

    /// <summary>
    /// Uses a ref-counted handle, so the project stays open if someone else holds it. Disposing the
    /// handle in finally releases only this call's reference.
    /// </summary>
    public async Task DeleteSubMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier)
    {
        var mapStorage = await OpenMapProject(mapProjectIdentifier, subMapIdentifier).ConfigureAwait(false);
        try
        {
            await mapStorage.Storage.DeleteSubMapInfo(subMapIdentifier);

            await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
        }
        finally
        {
            mapStorage?.Dispose();
        }
    }

    /// <inheritdoc/>
    public async Task<IMapStorageAccess> OpenMapProject(MapProjectIdentifier mapProjectIdentifier,
        SubMapIdentifier subMapIdentifier)
    {
        // Uses the ambient progress context when one exists and otherwise reports nowhere. The
        // returned proxy holds a tracker reference, and the caller must dispose it.
        var progressNotifier = MapProgressContext.GetProgressContext() ?? new NoOpProgressNotifier();
        var storageAccess = await OpenStorageForProjectIdentifier(mapProjectIdentifier, subMapIdentifier,
            progressNotifier).ConfigureAwait(false);
        return storageAccess;
    }

    public IAsyncEnumerable<SystemMapInfo> GetAllMaps()
    {
        return _fullSystemStorage.GetAllMaps();
    }

    IMapStorageAccess IMapProjectManager.MapAccess => MapAccess;

    public ISystemStorage SystemStorage => _fullSystemStorage;

    /// <summary>
    /// Clears the active map first, then disposes every tracked storage whatever its reference
    /// count.
    /// </summary>
    public void Dispose()
    {
        MapAccess.LoadMapAccess(null);
        _storageInstanceTracker.Dispose();
    }

    public async Task ActivateMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier)
    {
        try
        {

            // Unhooked before the old storage is disposed so that this deliberate disposal does
            // not fire WhenMapDisposes and an extra ActiveMapChanged. Removing before adding also
            // keeps the handler from being attached twice.
            MapAccess.Disposed -= WhenMapDisposes;

            DisposeStorage();

            // This can throw OperationCanceledException when the user declines a cloud download or
            // lacks a license. That exception lands in the catch below like any other failure.
            var storageAccess = await OpenStorageForProjectIdentifier(mapProjectIdentifier, subMapIdentifier,
                MapProgressContext.GetProgressContext() ?? new NoOpProgressNotifier()).ConfigureAwait(false);

            MapAccess.LoadMapAccess(storageAccess);

            // Hooked only after the new storage is loaded, so a later disposal of the active map
            // notifies listeners.
            MapAccess.Disposed += WhenMapDisposes;

            await RaiseStorageChanged();
        }
        catch (Exception)
        {
            // On any failure the wrapper is left empty and unhooked, and listeners are told that
            // the active map changed before the exception is rethrown.
            MapAccess.LoadMapAccess(null);
            MapAccess.Disposed -= WhenMapDisposes;
            await RaiseStorageChanged();
            throw;
        }
        finally
        {
            if (MapAccess is {IsLoaded: true, MapContext: not null})
            {
                _logger.LogInformation("Activating map {@MapContext}", MapAccess.MapContext);
            }
        }
    }

    public async Task<SystemMapInfo> GetMap(MapProjectIdentifier mapProjectIdentifier)
    {
        // Only the Id is validated. A null identifier is not checked here, and a null result from
        // system storage is passed back to the caller.
        if (string.IsNullOrWhiteSpace(mapProjectIdentifier.Id))
        {
            throw new ArgumentException("Map identifier cannot be null or whitespace.",
                nameof(mapProjectIdentifier));
        }

        var systemMapInfo = await _fullSystemStorage.GetMap(mapProjectIdentifier).ConfigureAwait(false);

        return systemMapInfo;
    }

    /// <summary>
    /// Returns the modified time of the map project, or <see langword="null"/> if the time could not be determined.
    /// </summary>
    public async Task<DateTime?> GetModifiedTime(MapProjectIdentifier mapProjectIdentifier)
    {
        // A legacy or existing project file reports its last write time. Otherwise the cached
        // cloud entry that matches both Id and Name supplies its creation time, and no match
        // yields null.
        var isLegacy = mapProjectIdentifier.TryGetLegacyFilePath(out var legacyPath);
        if (isLegacy == false)
        {
            var projectFilePath = await _projectRegistry.GetProjectFilePath(mapProjectIdentifier).ConfigureAwait(false);
            if (projectFilePath.Exists)
            {
                legacyPath = projectFilePath;
            }
            else
            {
                var cloudInfo = _projectRegistry.CachedCloudProjects
                    .FirstOrDefault(csi => csi.ProjectId == mapProjectIdentifier.Id &&
                                           csi.ProjectName == mapProjectIdentifier.Name);
                return cloudInfo?.CreatedAt.DateTime;
            }
        }

        var file = new FileInfo(legacyPath);
        return file.LastWriteTime;
    }

    /// <inheritdoc/>
    public event EventHandler<MapProjectEventArgs> MapProjectChanged;

    /// <summary>
    /// Both the license and the account events recompute ActiveUser in the same way. async void is
    /// needed for the event signature, and HandleAsync wraps the work.
    /// </summary>
    private async void WhenSelectedLicenseChanged(object sender, AsyncEventArgs e) =>
        await e.HandleAsync(async () => { await UpdateActiveUser(); }).ConfigureAwait(false);

    private async void WhenActiveUserAccountChanged(object sender, AsyncEventArgs e) =>
        await e.HandleAsync(async () => { await UpdateActiveUser(); }).ConfigureAwait(false);


    /// <summary>
    /// The active user is the active account only while a valid license is selected, otherwise
    /// null. For example, if the license is deselected, ActiveUser becomes null and the event fires
    /// once; a repeat notification with the same result returns early and fires nothing.
    /// </summary>
    private async Task UpdateActiveUser()
    {
        var hasLicense = await _accountManager.CurrentUserHasValidLicenseSelectedAsync().ConfigureAwait(false);
        var newActiveUser = hasLicense ? _accountManager.ActiveAccount : null;
        if (ActiveUser == newActiveUser)
        {
            return;
        }

        ActiveUser = newActiveUser;
        await ActiveUserChanged.InvokeAsync(this).ConfigureAwait(false);
    }

    /// <summary>
    /// Handler for the Sync action. It always offers a two-way sync.
    /// </summary>
    private async Task Sync(MapProjectIdentifier mapProjectIdentifier)
    {
        await PromptForSynchronization(mapProjectIdentifier, CloudSyncDirection.Bidirectional).ConfigureAwait(false);
    }

    /// <summary>
    /// Handler for ManageUsers. Legacy and unregistered projects are rejected before any dialog
    /// appears.
    /// </summary>
    private async Task ManageUsers(MapProjectIdentifier mapProjectIdentifier)
    {
        if (mapProjectIdentifier.TryGetLegacyFilePath(out _))
        {
            throw new ArgumentException("The specified map project is not in the cloud", nameof(mapProjectIdentifier));
        }

        var projectInfo = await _projectRegistry.FindProject(mapProjectIdentifier).ConfigureAwait(false);
        if (projectInfo == null)
        {
            throw new ArgumentException("The storage info for the specified map project could not be found",
                nameof(mapProjectIdentifier));
        }
        
        using var cts = new CancellationTokenSource();
        await using var progressNotifier = await ProgressMessage.ShowAsync(cancellationToken: cts).ConfigureAwait(false);
        try
        {
            // Cloud users are copied into editable ProjectUser objects. The role dialog changes
            // these same objects, which are read back in the loop below.
            var cloudUsers = await _cloudProjectManager.ListProjectUsers(mapProjectIdentifier.Id).ConfigureAwait(false);
            var users = cloudUsers.Select(u => new ProjectUser(u.UserId, u.Name, u.Email, u.Role))
                .ToList<IProjectUser>();
            var message = new SelectProjectUserRolesMessage(users);
            _application.Utility.Messenger.Send(message);
            // Handle the case where user closes window with the 'X' button
            await message.WaitForCompletion().ConfigureAwait(false);
            using var map = await OpenMapProject(mapProjectIdentifier, SubMapIdentifier.None).ConfigureAwait(false);
            // The map's sequence number bundle is copied into a new dictionary and sent with every
            // user update. Opening the map goes through the tracker, and the handle is released at
            // the end of the try block.
            var mapBundle = new Dictionary<Guid, long>((await map.Storage.GetMapInfo().ConfigureAwait(false)).SequenceNumberBundle);
            // Every listed user is written back, whether or not the dialog changed their role.
            foreach (var user in users)
            {
                await _cloudProjectManager.UpdateUserRoleAsync(mapProjectIdentifier.Id, user.UserId,
                    (Role) user.Role, user.MaximumObservationNumber, mapBundle);
            }

            // MapProjectChanged is raised only for entries that are not CloudStorageInfo.
            if (projectInfo is not CloudStorageInfo)
            {
                await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
            }
        }
        catch (Exception e)
        {
            // Any failure, including a cancellation, is logged and reported to the user instead of
            // propagating. The progress dialog is closed first so that the error notification is
            // not hidden behind it.
            _logger.LogWarning(e, "Failed to manage cloud project users");
            await progressNotifier.TryDisposeAsync().ConfigureAwait(false);
            await _application.Utility
                .ShowOkCancelNotification(Resource.ManageUsers, Resource.ManageUsers_Error, NotificationType.Error,
                    default, cts.Token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Handler for MoveToCloud. Legacy and unregistered projects are rejected.
    /// </summary>
    private async Task MoveToCloud(MapProjectIdentifier mapProjectIdentifier)
    {
        if (mapProjectIdentifier.TryGetLegacyFilePath(out _))
        {
            throw new ArgumentException("The specified map project is not in the cloud", nameof(mapProjectIdentifier));
        }

        var projectInfo = await _projectRegistry.FindProject(mapProjectIdentifier).ConfigureAwait(false);
        if (projectInfo == null)
        {
            throw new ArgumentException("The storage info for the specified map project could not be found",
                nameof(mapProjectIdentifier));
        }

        using var cts = new CancellationTokenSource();
        await using var progressMessage = await ProgressMessage.ShowAsync(cancellationToken: cts).ConfigureAwait(false);
        // Tracked storage for the project is force-closed before the import, so no open instance
        // is left over the files being imported.
        await _storageInstanceTracker.ForceClose(mapProjectIdentifier);
        await _mapProjectImportService.ImportProjectToCloud(projectInfo, progressMessage).ConfigureAwait(false);
        await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
    }

    /// <summary>
    /// Pairs an action key with its display data and handler. The handler is a method group bound
    /// to this manager.
    /// </summary>
    private static KeyValuePair<SupportedMapProjectAction, MapProjectAction> CreateMapProjectAction(
        SupportedMapProjectAction supportedAction,
        string displayName,
        AppIcon icon,
        Func<MapProjectIdentifier, Task> action)
    {
        return new KeyValuePair<SupportedMapProjectAction, MapProjectAction>(supportedAction,
            new(displayName, icon, action));
    }

    private async Task LeaveCloudProject(MapProjectIdentifier mapProjectIdentifier)
    {
        if (mapProjectIdentifier.TryGetLegacyFilePath(out _))
        {
            throw new ArgumentException("The specified map project is not in the cloud", nameof(mapProjectIdentifier));
        }

        var projectInfo = await _projectRegistry.FindProject(mapProjectIdentifier).ConfigureAwait(false);
        if (projectInfo == null)
        {
            throw new ArgumentException("The storage info for the specified map project could not be found",
                nameof(mapProjectIdentifier));
        }

        // Leave is only valid for a non-local CloudStorageInfo entry, which is also the only case
        // where GetActionsForMapProject offers it.
        if (projectInfo.IsLocal || projectInfo is not CloudStorageInfo cloudInfo)
        {
            throw new InvalidOperationException("The specified map project does not allow the leave cloud action");
        }
        
        // The steps run in a fixed order: cloud membership ends first, then the registry entry is
        // removed, then the local files are deleted.
        await cloudInfo.LeaveCloudProject(_accountManager, _cloudProjectManager, (ILogger) _logger).ConfigureAwait(false);
        await _projectRegistry.RemoveProject(mapProjectIdentifier);
        var projectFilePath = await _projectRegistry.GetProjectFilePath(mapProjectIdentifier).ConfigureAwait(false);
        await SafeDeleteProject(mapProjectIdentifier, projectFilePath).ConfigureAwait(false);

        await MapProjectChanged.InvokeAsync(this, new(mapProjectIdentifier));
    }

    /// <summary>
    /// Force-closing first disposes any shared storage for the project, whatever its reference
    /// count, before the delete loop starts. Only the delete itself is retried.
    /// </summary>
    private async Task SafeDeleteProject(MapProjectIdentifier mapProjectIdentifier, FilePath filePath)
    {
        await _storageInstanceTracker.ForceClose(mapProjectIdentifier);

        await SafeDeletePipeline.ExecuteAsync(async _ =>
        {
            await mapProjectIdentifier.SafeDeleteProject(filePath, _melbevoPathsProvider);

        }).ConfigureAwait(false);
    }

    private async Task<IMapStorageAccess> OpenStorageForProjectIdentifier(MapProjectIdentifier mapProjectIdentifier,
        SubMapIdentifier subMapIdentifier,
        IProgressNotifier progressNotifier)
    {
 
        // Captured by BuildStorage. It is set only when the tracker actually builds new storage
        // for a cloud map that was not yet downloaded and the user agreed to download it.
        var initiateSync = false;

        // Called by the tracker only when no instance exists for the identifier. Legacy paths open
        // through SQLite, and everything else opens through the data-sync factory.
        async Task<IGeoMapStorage> BuildStorage(MapProjectIdentifier id)
        {
            if (id.TryGetLegacyFilePath(out _))
            {
                return await _sqliteMapFactory.OpenMap(id).ConfigureAwait(false);
            }

            var info = await GetMap(mapProjectIdentifier).ConfigureAwait(false);

            if (info == null)
            {
                throw new ArgumentException("The map with the specified identifier doesn't seem to exist");
            }

            // A cloud map that is not downloaded needs a valid license and the user's consent.
            // Either a missing license or a refusal throws OperationCanceledException, and nothing
            // is added to the tracker.
            if (info is SystemCloudMapInfo {IsDownloaded: false})
            {
                await VerifyLicense().ConfigureAwait(false);
                var confirmDownload = await PromptForCloudDownload().ConfigureAwait(false);

                if (!confirmDownload)
                {
                    throw new OperationCanceledException();
                }

                initiateSync = true;
            }

            return await DataSyncMapFactory.OpenMap(new OpenMapRequest(mapProjectIdentifier, true, progressNotifier))
                .ConfigureAwait(false);
        }

        // The tracker increments the reference count and wraps the storage in a proxy, reusing the
        // existing instance when the project is already open.
        var storageAccess =
            await _storageInstanceTracker.GetInstance(mapProjectIdentifier, subMapIdentifier, BuildStorage);
        // Don't initiate sync for cancelled downloads
        if (!initiateSync || storageAccess.Storage is not ICloudMapStorage)
        {
            return storageAccess;
        }

        try
        {
            // After a fresh download the user is asked about a download-direction sync. A
            // cancellation there keeps the opened storage, while any other error releases this
            // reference and rethrows.
            await PromptForSynchronization(mapProjectIdentifier, CloudSyncDirection.Download);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            storageAccess.Dispose();
            throw;
        }

        return storageAccess;
    }

    private async Task VerifyLicense()
    {
        // Any non-null result is treated as a blocking license problem and turned into a
        // cancellation, so callers handle it like a declined prompt.
        var result = await LicenseRequiredNotification.DetermineAndShow(_application, _accountManager,
            Resource.MapProjectManager__License_required_to_create_cloud_projects,
            [LicenseScope.PrimaryLicense, LicenseScope.Plugin], type: NotificationType.Error);
        if (result is not null)
        {
            throw new OperationCanceledException("Cannot create a cloud map project without a valid license");
        }
    }

    /// <summary>
    /// Handler for the Download action. It opens the map through the factory directly, not through
    /// the tracker, and disposes that storage when the method ends, after the sync prompt has
    /// returned.
    /// </summary>
    private async Task DownloadFromCloud(MapProjectIdentifier mapProjectIdentifier)
    {
        await VerifyLicense().ConfigureAwait(false);
        using var cts = new CancellationTokenSource();
        await using var progressMessage = await ProgressMessage.ShowAsync(cancellationToken: cts).ConfigureAwait(false);
        using var storage = await DataSyncMapFactory.OpenMap(
            new OpenMapRequest(mapProjectIdentifier, true, progressMessage)).ConfigureAwait(false);
        if (storage is ICloudMapStorage)
        {
            await PromptForSynchronization(mapProjectIdentifier, CloudSyncDirection.Download).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Offers three choices. Sync Now shows a progress dialog and waits for the session to finish.
    /// Sync in Background starts the session without waiting for it. Sync Later does nothing.
    /// </summary>
    private async Task PromptForSynchronization(MapProjectIdentifier mapProjectIdentifier,
        CloudSyncDirection direction)
    {
        var syncingNotification = await BlockingUserNotification.ShowNormal(
            Resource.MapProjectManager_The_map_project_is_ready_to_open__Additional_data_may_need_to_be_synchronized__Would_you_like_to_synchronize_now_,
            string.Empty, actions: new[]
            {
                NotificationAction.ForAction(async () =>
                    {
                        using var cts = new CancellationTokenSource();
                        await using var progressMessage = await ProgressMessage.ShowAsync(cancellationToken: cts);
                        var session = await _synchronizationController.Value.Synchronize(mapProjectIdentifier, direction);
                        using var cancellationRegistration =
                            progressMessage.CancellationToken.Register(() => session.Cancel().SafeFireAndForget());
                        using var progressScope = session.AttachProgressNotifier(progressMessage);
                        await session.WaitForCompletion(CancellationToken.None);
                    },
                    Resource.MapProjectManager_Sync_Now),
                NotificationAction.ForAction(
                    () => _synchronizationController.Value.Synchronize(mapProjectIdentifier, direction),
                    Resource.MapProjectManager_Sync_in_Background),
                NotificationAction.NoOp(Resource.MapProjectManager_Sync_Later),
            }).ConfigureAwait(false);
        // ShowNormal yields a second task that is awaited as well. The other prompts below use the
        // same two-level await.
        await syncingNotification;
    }

    /// <summary>
    /// The flag stays false unless the Leave action runs, so Do Nothing or any other dismissal
    /// counts as not leaving.
    /// </summary>
    private static async Task<bool> PromptForCloudLeave()
    {
        var leaveCloud = false;
        await (await BlockingUserNotification.Show(
            Resource.PromptForCloudDeletion_Would_you_like_to_delete_the_project_from_the_cloud, string.Empty,
            actions: new[]
            {
                NotificationAction.ForAction(() => leaveCloud = true, Resource.LeaveCloudProject),
                NotificationAction.NoOp(Resource.PromptForCloudLeave_Do_Nothing),
            }).ConfigureAwait(false));
        return leaveCloud;
    }

    /// <summary>
    /// Returns true only when Delete from Cloud is chosen. Keep in Cloud and any dismissal return
    /// false.
    /// </summary>
    private static async Task<bool> PromptForCloudDeletionVerification()
    {
        var deleteFromCloud = false;
        await (await BlockingUserNotification.Show(
            Resource.PromptForCloudDeletion_Would_you_like_to_delete_the_project_from_the_cloud, string.Empty,
            actions: new[]
            {
                NotificationAction.ForAction(() => deleteFromCloud = true, Resource.DeleteFromCloud),
                NotificationAction.ForAction(() => deleteFromCloud = false, Resource.KeepInCloud),
            }).ConfigureAwait(false));
        return deleteFromCloud;
    }

    /// <summary>
    /// Like the verification prompt but with a Cancel choice. Cancel throws
    /// OperationCanceledException, which aborts DeleteMap before any local file is touched.
    /// </summary>
    private static async Task<bool> PromptForDeletionPreference()
    {
        var deleteFromCloud = false;
        var cancel = false;
        await (await BlockingUserNotification.Show(
            Resource.PromptForCloudDeletion_Would_you_like_to_delete_the_project_from_the_cloud, string.Empty,
            actions: new[]
            {
                NotificationAction.ForAction(() => deleteFromCloud = true, Resource.DeleteFromCloud),
                NotificationAction.ForAction(() => deleteFromCloud = false, Resource.KeepInCloud),
                NotificationAction.ForAction(() => cancel = true, Resource.Cancel),
            }).ConfigureAwait(false));
        if (cancel)
        {
            throw new OperationCanceledException();
        }

        return deleteFromCloud;
    }

    /// <summary>
    /// Returns true only for Download. Cancel or a dismissal returns false, and BuildStorage turns
    /// that into OperationCanceledException.
    /// </summary>
    private static async Task<bool> PromptForCloudDownload()
    {
        var download = false;
        await (await BlockingUserNotification.Show(
            Resource.PromptForCloudDownload_Would_you_like_to_download_the_map_project, string.Empty,
            actions: new[]
            {
                NotificationAction.ForAction(() => download = true, Resource.Download),
                NotificationAction.NoOp(Resource.Cancel),
            }).ConfigureAwait(false));
        return download;
    }

    private void DisposeStorage()
    {
        MapAccess.Dispose();
    }

    private async Task RaiseStorageChanged()
    {
        await ActiveMapChanged.InvokeAsync(this).ConfigureAwait(false);
    }


    /// <summary>
    /// Disposed is a synchronous event, so the async notification is started without being awaited.
    /// </summary>
    private void WhenMapDisposes(object sender, EventArgs e)
    {
        RaiseStorageChanged().SafeFireAndForget();
    }


    // Called when leaving the harvest screen
    private async void WhenViewContextIsCleaned(object sender, ViewContextCleanEventArgs e)
    {
        // Only leaving the harvest context deactivates the map. Other contexts are ignored.
        if (e.Context != MelbevoViewContext.Harvest)
        {
            return;
        }

        await e.HandleAsync(async () =>
        {
            try
            {
                await DeactivateMap();
            }
            // If a map hasn't been selected yet, trying to deactivate throws
            catch (Exception ex)
            {
                // A deactivation failure is logged and swallowed so that the context cleanup can
                // continue.
                _logger.LogWarning(ex, "Map disposable failed during harvest view context cleaning");
            }
        });
    }

    /// <summary>
    /// Handle returned for tracked storage. Members and events forward to the wrapped access, and
    /// Dispose only releases the tracker reference through the supplied disposable.
    /// </summary>
    [Decorator(typeof(IMapStorageAccess))]
    public sealed class RefCountMapStorageProxy : IMapStorageAccess
    {
        private readonly IDisposable _disposable;
        private IMapStorageAccess _decoratee;

        /// <summary>
        /// Chains to the private constructor to set the decoratee, then stores the same access
        /// object and requires a non-null release disposable.
        /// </summary>
        public RefCountMapStorageProxy(IMapStorageAccess mapStorageAccess, IDisposable instanceDisposable) : this(
            mapStorageAccess)
        {
            MapStorageAccess = mapStorageAccess;
            _disposable = instanceDisposable ??
                          throw new ArgumentNullException(nameof(instanceDisposable));
        }

        public IMapStorageAccess MapStorageAccess { get; }

        /// <summary>
        /// Does not dispose the wrapped access or the shared storage. It only runs the release
        /// callback that GetRefCountedStorage supplied.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }

        private RefCountMapStorageProxy(IMapStorageAccess decoratee)
        {
            SetDecoratee(decoratee);
        }

        private void SetDecoratee(IMapStorageAccess decoratee)
        {
            _decoratee = decoratee ?? throw new ArgumentNullException(nameof(decoratee));
        }

        public bool IsLoaded => _decoratee.IsLoaded;

        public bool IsDisposed => _decoratee.IsDisposed;

        public IGeoMapStorage CachedStorage => _decoratee.CachedStorage;

        public IMapDataExtractor DataExtractor => _decoratee.DataExtractor;

        public MapProjectContext MapContext => _decoratee.MapContext;

        public PhysicalToDisplayConverter PlotDisplayConverter => _decoratee.PlotDisplayConverter;

        public IGeoMapStorage Storage => _decoratee.Storage;

        /// <summary>
        /// Event accessors subscribe directly on the wrapped access. Handlers therefore attach to
        /// the underlying instance, and removal through the proxy works because the same delegate
        /// is passed on.
        /// </summary>
        public event EventHandler Disposed
        {
            add => _decoratee.Disposed += value;
            remove => _decoratee.Disposed -= value;
        }

        public event EventHandler<PlotDataChangedEventArgs<IdentifierDataKey>> IdentifierDataChanged
        {
            add => _decoratee.IdentifierDataChanged += value;
            remove => _decoratee.IdentifierDataChanged -= value;
        }

        public event EventHandler<IdentifierDeletedEventArgs> IdentifierDeleted
        {
            add => _decoratee.IdentifierDeleted += value;
            remove => _decoratee.IdentifierDeleted -= value;
        }

        public event EventHandler<IdentifierSavedEventArgs> IdentifierSaved
        {
            add => _decoratee.IdentifierSaved += value;
            remove => _decoratee.IdentifierSaved -= value;
        }

        public event EventHandler<MapInfoUpdatedEventArgs> MapInfoUpdated
        {
            add => _decoratee.MapInfoUpdated += value;
            remove => _decoratee.MapInfoUpdated -= value;
        }

        public event EventHandler<PlotDeletedEventArgs> PlotDeleted
        {
            add => _decoratee.PlotDeleted += value;
            remove => _decoratee.PlotDeleted -= value;
        }

        public event EventHandler<PlotSavedEventArgs> PlotSaved
        {
            add => _decoratee.PlotSaved += value;
            remove => _decoratee.PlotSaved -= value;
        }

        public event EventHandler<QuickNoteChangedEventArgs> QuickNoteChanged
        {
            add => _decoratee.QuickNoteChanged += value;
            remove => _decoratee.QuickNoteChanged -= value;
        }

        public event EventHandler<SettingChangedEventArgs> SettingChanged
        {
            add => _decoratee.SettingChanged += value;
            remove => _decoratee.SettingChanged -= value;
        }

        public event EventHandler<TemplateChangedEventArgs> TemplateChanged
        {
            add => _decoratee.TemplateChanged += value;
            remove => _decoratee.TemplateChanged -= value;
        }

        public event EventHandler<PlotDataChangedEventArgs<TraitDataKey>> TraitDataChanged
        {
            add => _decoratee.TraitDataChanged += value;
            remove => _decoratee.TraitDataChanged -= value;
        }

        public event EventHandler<TraitDeletedEventArgs> TraitDeleted
        {
            add => _decoratee.TraitDeleted += value;
            remove => _decoratee.TraitDeleted -= value;
        }

        public event EventHandler<TraitSavedEventArgs> TraitSaved
        {
            add => _decoratee.TraitSaved += value;
            remove => _decoratee.TraitSaved -= value;
        }

        public event EventHandler<SequenceNumberChangedEventArgs> SequenceNumberChanged
        {
            add => _decoratee.SequenceNumberChanged += value;
            remove => _decoratee.SequenceNumberChanged -= value;
        }
    }

    // Tracks state of storage instances that are currently in use.
    private sealed partial class StorageInstanceTracker : IDisposable
    {
        /// <summary>
        /// One entry per project identifier. All submaps of a project share the same storage
        /// instance.
        /// </summary>
        private readonly Dictionary<MapProjectIdentifier, RefCountMapStorageInstance> _instances = [];
        /// <summary>
        /// Serializes lookup and creation so that concurrent opens of one project build storage
        /// once. Creation, including any download prompt, is awaited while the lock is held, so
        /// other GetInstance calls wait meanwhile.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);
        /// <summary>
        /// Set to 1 once disposal starts, through Interlocked, so that the disposal work runs a
        /// single time.
        /// </summary>
        private int _disposed;

        public void Dispose()
        {
            // Only the first caller swaps 0 to 1 and proceeds; later calls see 1 and return. All
            // storages are disposed whatever their reference counts.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
            {
                return;
            }

            _instances.Values.ForEach(v => v.Dispose());
            _instances.Clear();
        }

        public async Task<IMapStorageAccess> GetInstance(MapProjectIdentifier identifier,
            SubMapIdentifier subMapIdentifier, Func<MapProjectIdentifier, Task<IGeoMapStorage>> storageCreator)
        {
            // CompareExchange with 1 and 1 acts as an atomic read: it writes 1 only when the value
            // is already 1 and returns the current value. For example, with _disposed at 0 it
            // returns 0 and changes nothing.
            if (Interlocked.CompareExchange(ref _disposed, 1, 1) == 1)
            {
                throw new ObjectDisposedException(nameof(StorageInstanceTracker));
            }
            RefCountMapStorageInstance instance;
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (!_instances.TryGetValue(identifier, out instance))
                {
                    // If the creator throws, nothing is added and no count changes, and disposing
                    // the lock scope still releases the semaphore.
                    var storage = await storageCreator(identifier);
                    instance = new(storage, identifier, this);
                    _instances.Add(identifier, instance);
                }

                instance.RefCount += 1;
            }
            // The proxy is built outside the lock. If building fails, GetRefCountedStorage
            // releases the reference taken above.
            return await instance.GetRefCountedStorage(subMapIdentifier).ConfigureAwait(false);
        }

        public async Task ForceClose(MapProjectIdentifier mapProjectIdentifier)
        {
            // Removes the entry and disposes its storage at once, even while proxies are still
            // out. Later opens build a fresh instance.
            if (!_instances.TryGetValue(mapProjectIdentifier, out var instance))
            {
                return;
            }
            // This will result in a decrement happening after the object is removed. This is OK since decrementing to a disposed object doesn't have any negative effect
            _instances.Remove(mapProjectIdentifier);
            await instance.TryDisposeAsync();
        }
    }

    // Wraps an IMapStorageAccess with reference counting logic. Relies on IMapProjectManager to expose an interface where IMapStorage disposal is never directly touched.
    private sealed class RefCountMapStorageInstance(
        IGeoMapStorage mapStorage,
        MapProjectIdentifier identifier,
        StorageInstanceTracker tracker) : IDisposable
    {
        /// <summary>
        /// Owns the underlying storage, which is disposed only by this instance's Dispose.
        /// </summary>
        private readonly IGeoMapStorage _mapStorage =
            mapStorage ?? throw new ArgumentNullException(nameof(mapStorage));

        private readonly StorageInstanceTracker _tracker =
            tracker ?? throw new ArgumentNullException(nameof(tracker));

        /// <summary>
        /// Incremented under the tracker's lock in GetInstance; the release path goes through the
        /// tracker's Decrement.
        /// </summary>
        public int RefCount { get; set; } = 0;
        /// <summary>
        /// A null identifier throws ArgumentException rather than ArgumentNullException.
        /// </summary>
        public MapProjectIdentifier Identifier { get; } = identifier ??
                                                          throw new ArgumentException(
                                                              "The map storage project identifier cannot be null");

        public void Dispose()
        {
            _mapStorage.Dispose();
        }

        /// <summary>
        /// Each call builds a fresh access object over the shared storage. Cloud storage gets a
        /// CloudMapStorageAccess whose map info is marked as downloaded, and anything else gets a
        /// plain MapStorageAccess.
        /// </summary>
        public async Task<IMapStorageAccess> GetRefCountedStorage(SubMapIdentifier subMapIdentifier)
        {
            try
            {
                if (_mapStorage is ICloudMapStorage cloudMapStorage)
                {
                    var cloudStorageAccess = await CloudMapStorageAccess.Create(cloudMapStorage, new SystemCloudMapInfo(
                        cloudMapStorage.MapProjectIdentifier,
                        true, null, null), subMapIdentifier);
                    // Rx's Disposable.Create runs its callback on the first Dispose only, so
                    // disposing a proxy twice releases a single reference.
                    return new RefCountMapStorageProxy(cloudStorageAccess,
                        Disposable.Create(this, i => _tracker.Decrement(i)));
                }

                var storageAccess =
                    await MapStorageAccess.Create(_mapStorage,
                        new SystemMapInfo(_mapStorage.MapProjectIdentifier, null, null), subMapIdentifier);
                return new RefCountMapStorageProxy(storageAccess,
                    Disposable.Create(this, i => _tracker.Decrement(i)));
            }
            catch
            {
                // Building the access failed after GetInstance had already counted this reference,
                // so it is released here before rethrowing.
                _tracker.Decrement(this);
                throw;
            }
        }
    }
}
