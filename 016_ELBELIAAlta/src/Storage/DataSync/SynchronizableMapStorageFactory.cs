/*
 * Creates a project by checking cloud access, making a new id, a project folder and a SQLite map
 * file, running the request's optional initializer, and then registering it; cloud requests also
 * create the cloud project. Any failure along the way deletes the new folder and rethrows. OpenMap
 * resolves the project through the registry, requires its file to be on this device, and opens
 * that file.
 */
using System.IO;
using DorneBex.DataSync;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Storage.DataSync;

/// <summary>
/// Creates and opens map projects: local ones as SQLite map files in the registry's project
/// folders; cloud ones only for an account with cloud access.
/// </summary>
public sealed class SynchronizableMapStorageFactory
{
    private readonly IAccountManager _accountManager;
    private readonly ICloudProjectManager _cloudProjectManager;
    private readonly IProjectRegistry _projectRegistry;
    private readonly ILogger<SynchronizableMapStorageFactory> _logger;

    public SynchronizableMapStorageFactory(IAccountManager accountManager, IAuthorizationTokenProvider authorizationTokenProvider,
        ICloudProjectManager cloudProjectManager, IProjectRegistry projectRegistry, ILoggerFactory loggerFactory)
    {
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
        ArgumentNullException.ThrowIfNull(authorizationTokenProvider);
        _cloudProjectManager = cloudProjectManager ?? throw new ArgumentNullException(nameof(cloudProjectManager));
        _projectRegistry = projectRegistry ?? throw new ArgumentNullException(nameof(projectRegistry));
        _logger = (loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory))).CreateLogger<SynchronizableMapStorageFactory>();
    }

    public async Task<MapProjectIdentifier> CreateMap(CreateMapRequest createMapRequest)
    {
        ArgumentNullException.ThrowIfNull(createMapRequest);
        if (createMapRequest is CreateCloudMapRequest && !_accountManager.ActiveAccount.HasCloudAccess())
        {
            throw new InvalidOperationException("Cloud projects can only be created with an account that has cloud access");
        }

        var mapInfo = createMapRequest.MapInfo;
        // A fresh id on every call; it also picks the project's folder through
        // GetProjectDirectory.
        var projectId = FirebaseIDGenerator.GenerateID();
        var identifier = new MapProjectIdentifier(mapInfo.Name, projectId);
        // Touch creates the folder before the file; the catch block cleans up by deleting this
        // folder.
        var folder = (await _projectRegistry.GetProjectDirectory(projectId).ConfigureAwait(false)).Touch();
        var file = folder.CombineWithFilePath(_projectRegistry.GetProjectFileName(mapInfo.Name));
        var user = await _accountManager.GetActiveUserInfo(Role.Owner).ConfigureAwait(false);
        // The subscription comes from the selected licence assignment; with no account, no
        // assignments or none selected, the unlicensed id is used.
        var subscriptionId = _accountManager.ActiveAccount?.LicenseAssignments?.FirstOrDefault(l => l.IsSelected)?.SubscriptionId
                             ?? LocalStorageInfo.UnlicensedSubscriptionId;

        _logger.LogInformation("Creating map project {MapProject} at {File}", identifier, file);
        try
        {
            // The using block closes the map file before the project is registered, so the
            // GeoMapStorage handed to the initializer must not be kept after it returns.
            using (var mapStorage = new SQLiteMapFactory().CreateMap(mapInfo, file))
            {
                mapStorage.UpdateMapInfo(mapInfo);
                if (createMapRequest.InitializeMap is not null)
                {
                    // With no notifier in the request, a no-op one is passed, so the initializer
                    // can always report progress.
                    await createMapRequest.InitializeMap(new GeoMapStorage(mapStorage, identifier),
                        createMapRequest.ProgressNotifier ?? new NoOpProgressNotifier()).ConfigureAwait(false);
                }
            }

            // The fourth argument is true for local requests and false for cloud ones; the folder
            // path comes from the request and defaults to "/".
            var storageInfo = new LocalStorageInfo(mapInfo.Name, subscriptionId, projectId, createMapRequest is not CreateCloudMapRequest, file,
                user.Id, null, null, createMapRequest.FolderPath) { StorageType = StorageType.Sqlite };
            if (createMapRequest is CreateCloudMapRequest)
            {
                await _cloudProjectManager.CreateProject(new(projectId, mapInfo.Name, null, 249, createMapRequest.FolderPath, subscriptionId)).ConfigureAwait(false);
            }

            // Registration comes last, so a project enters the list only after its file and any
            // cloud project exist.
            await _projectRegistry.AddOrReplaceStorageInfo(storageInfo, false).ConfigureAwait(false);
            return identifier;
        }
        catch
        {
            // Nothing of a failed creation stays on disk.
            if (folder.Exists)
            {
                // Removes the file and everything the initializer wrote.
                folder.DeleteRecursive();
            }

            // A bare throw keeps the original exception and its stack trace.
            throw;
        }
    }

    public async Task<IGeoMapStorage> OpenMap(OpenMapRequest openMapRequest)
    {
        ArgumentNullException.ThrowIfNull(openMapRequest);
        var identifier = openMapRequest.MapProjectIdentifier;
        // An unregistered project is an ArgumentException, not a null result.
        var storageInfo = await _projectRegistry.FindProject(identifier).ConfigureAwait(false)
                          ?? throw new ArgumentException($"The map project {identifier} is not registered", nameof(openMapRequest));
        if (!File.Exists(storageInfo.Filepath))
        {
            // A cloud project whose file is not on this device ends here; no download is made in
            // this method.
            if (storageInfo is CloudStorageInfo)
            {
                throw new InvalidOperationException($"The cloud project {identifier} is not on this device and cannot be downloaded without a cloud account");
            }

            throw new FileNotFoundException("The map project's file does not exist", storageInfo.Filepath);
        }

        // ?. lets the progress call pass when the notifier is null; the progress is indeterminate
        // because the open below reports no steps.
        openMapRequest.ProgressNotifier?.UpdateProgress(Progress.Indeterminate);
        return new GeoMapStorage(new SQLiteMapFactory().OpenMap(storageInfo.Filepath), identifier);
    }
}
