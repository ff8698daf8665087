/*
 * Imports map project files into the local project registry and pushes local projects to the
 * cloud. File and stream imports end in ImportProjectFile, which either copies the database or
 * rebuilds its operations queue into a per-project folder, opens it and makes it the current
 * project. Cloud import first makes sure the operations queue holds the full history, rebuilding
 * it in place from a backup copy if needed. It then creates the remote project from the local
 * database's map info and registers the resulting cloud storage info. A Conflict reply from
 * project creation causes one retry that forces the rebuild path, where the user decides whether
 * to push a separate copy under a fresh project ID.
 */
using ELBELIA.Alta.Cloud;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.Storage.System;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.DataSync.Exceptions;
using DorneBex.DataSync.Model;
using DorneBex.DataSync.Template;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Wpf;
using DorneBex.WebApi.Shared.Models.Dtos;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging.Abstractions;

namespace ELBELIA.Alta.Builtins
{
    [Injectable<IMapProjectImportService>(InjectAs.ForwardSingleton)]
    [Injectable(InjectAs.Singleton)]
    public sealed class MapProjectImportService
        : IMapProjectImportService
    {
        private readonly IAccountManager _accountManager;
        private readonly IAnalytics _analytics;
        private readonly IAuthorizationTokenProvider _authorizationTokenProvider;
        private readonly IOptions<BackendSettings> _backendSettings;
        private readonly ICloudProjectManager _cloudProjectManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Kept so that the read-only storage opened during cloud project creation can build its
        /// own loggers.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;
        private readonly IProjectRegistry _projectRegistry;

        public MapProjectImportService(
            IAccountManager accountManager,
            IAuthorizationTokenProvider authorizationTokenProvider,
            ICloudProjectManager cloudProjectManager,
            IProjectRegistry projectRegistry,
            IOptions<BackendSettings> backendSettings,
            IAnalytics analytics,
            ILoggerFactory loggerFactory)
        {
            _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
            _authorizationTokenProvider = authorizationTokenProvider ?? throw new ArgumentNullException(nameof(authorizationTokenProvider));
            _cloudProjectManager = cloudProjectManager ?? throw new ArgumentNullException(nameof(cloudProjectManager));
            _projectRegistry = projectRegistry ?? throw new ArgumentNullException(nameof(projectRegistry));
            _backendSettings = backendSettings ?? throw new ArgumentNullException(nameof(backendSettings));
            _analytics = analytics ?? throw new ArgumentNullException(nameof(analytics));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            // Every dependency is null-checked here, so the other methods use the fields without
            // further checks.
            _logger = loggerFactory.CreateLogger<MapProjectImportService>();
        }

        public async Task<MapProjectIdentifier?> ImportProjectFromFile(
            FilePath filePath,
            IProgressNotifier progressNotifier)
        {
            // Files whose extension does not match the project file type are ignored and give null
            // rather than an error.
            if (MelbevoPaths.DataSyncMapProjectFile.MatchesExtension(filePath))
            {
                var result = await this.ImportProjectFile(filePath, progressNotifier);
                return result is null ? null : new MapProjectIdentifier(result.Name, result.ProjectId);
            }

            return null;
        }

        /// <summary>
        /// Imports a project file that arrives as a stream (a shared or dropped file): it is copied
        /// to a temporary folder under its own name and imported from there.
        /// </summary>
        public async Task<MapProjectIdentifier?> ImportMapProjectFromStream(string fileName, Stream stream, IProgressNotifier progressNotifier)
        {
            ArgumentNullException.ThrowIfNull(stream);
            // A randomly named folder under the system temp path, so the copy below cannot collide
            // with an existing file and CreateNew cannot fail for that reason.
            var folder = new DirectoryPath(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).Touch();
            try
            {
                // Path.GetFileName strips any directory part from the supplied name, so the copy
                // always lands inside the temp folder.
                var filePath = folder.CombineWithFilePath(Path.GetFileName(fileName));
                await using (var file = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
                {
                    await stream.CopyToAsync(file, progressNotifier.CancellationToken).ConfigureAwait(false);
                }

                return await ImportProjectFromFile(filePath, progressNotifier).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure and cancellation alike. The import copies or rebuilds
                // the database into the project folder rather than moving it, so the temp copy can
                // go.
                folder.DeleteRecursive();
            }
        }

        public async Task<MapProjectIdentifier?> ImportProjectToCloud(LocalStorageInfo info, IProgressNotifier progressNotifier)
        {
            // With retry set, the rebuild path runs even when the operations table is complete.
            // That path asks the user about an existing cloud project and can move the project to
            // a new ID.
            async Task<MapProjectIdentifier?> ImportProjectToCloudInternal(bool retry = false)
            {
                var storageInfo = info;
                var databaseInfo = await DataStorageInspector.GetProjectDatabaseInfo(new FileInfo(info.Filepath));

                // We need the Operations Queue with the full history to sync with the cloud, so re-sync if it's not complete. This can occur when importing
                // projects that were copied to a mobile application.
                if (databaseInfo.OperationsTableIsComplete != true || retry)
                {
                    // May return a different storage info whose project ID and file path belong to
                    // a newly imported copy, and the cloud project is then created from that copy.
                    storageInfo = await RecreateProjectForCloudImport(databaseInfo, info, progressNotifier);
                }

                if (storageInfo == null)
                {
                    return null;
                }

                // The virtual folder comes from the original info even when the storage info was
                // replaced by a rebuilt copy.
                var result = await CreateCloudProjectFromImportAsync(storageInfo.ProjectId, storageInfo.Name, storageInfo.Color, storageInfo.Icon, virtualFolderPath: info.FolderPath);
                return result is null ? null : new MapProjectIdentifier(result.Name, result.ProjectId);
            }

            _logger.LogInformation("Beginning import of cloud project {Project}", info.ProjectId);

            _analytics.TrackEvent("import-to-cloud");

            try
            {
                // The first attempt runs on the thread pool. The Conflict retry below is awaited
                // directly, and anything it throws is not caught here.
                return await Task.Run(() => ImportProjectToCloudInternal());
            }
            catch (CreateCloudProjectException createCloudProjectException)
            {
                _logger.LogWarning(createCloudProjectException, "Failed to import project to cloud");
                // Conflict gets exactly one retry, which goes through the existing-cloud-project
                // check and prompt. Any other status code is shown to the user and ends the import
                // with null.
                if (createCloudProjectException.StatusCode == System.Net.HttpStatusCode.Conflict)
                {
                    return await ImportProjectToCloudInternal(retry: true);
                }
                else
                {
                    await UserNotification.ShowError(createCloudProjectException.Message, string.Empty);
                    return null;
                }
            }
        }

        /// <summary>
        /// Create a cloud project using variables pulled from a <see cref="LocalStorageInfo"/>.
        /// </summary>
        private async Task<LocalStorageInfo?> CreateCloudProjectFromImportAsync(
            string projectId,
            string? projectName,
            string? color,
            int? icon,
            string? virtualFolderPath)
        {
            // Check if a folder exists with the projectId
            var folder = await _projectRegistry.GetProjectDirectory(projectId);
            // The project folder is created if missing, but the database must already be in it
            // under the registry's file name for this project name, or an IOException follows.
            folder.Touch();

            var user = await _accountManager.GetActiveUserInfo(Role.ProjectManager);
            var userAccount = await _accountManager.RefreshActiveUserAccount();
            // A selected license is required, and the account must also have cloud access. A
            // non-null license implies the account itself was found, so the second check is
            // reached only with an account.
            var softwareLicense = userAccount?.LicenseAssignments?.FirstOrDefault(x => x.IsSelected);
            if (softwareLicense == null)
            {
                throw new InvalidOperationException("Valid software license must exist to create a cloud project");
            }
            else if (!userAccount.HasCloudAccess())
            {
                throw new InvalidOperationException("Cannot create cloud projects with a perpetual license");
            }

            string databasePath = Path.Combine(folder, _projectRegistry.GetProjectFileName(projectName));

            // Check if a project exist for it
            if (!File.Exists(databasePath))
            {
                throw new IOException($"Project matching {projectName} does not exist");
            }

            // Projects without a stored color take the theme's primary brush color as a string.
            if (string.IsNullOrEmpty(color))
            {
                color = MelbevoMaterialTheme.PrimaryBrush.Color.ToString();
            }

            virtualFolderPath = this.GetValidVirtualFolderPath(virtualFolderPath);

            var localInfo = new LocalStorageInfo(
                projectName,
                softwareLicense.SubscriptionId,
                projectId,
                false,
                databasePath,
                user.Id,
                color,
                icon,
                virtualFolderPath,
                new Uri(_backendSettings.Value.Uri));

            _logger.LogDebug("Creating cloud project {ProjectId}", localInfo.ProjectId);

            // The local database is opened read-only only to read its map info for the request
            // metadata, and it is disposed before the remote project is created.
            var storage = await GeoMapStorage.OpenReadOnly(localInfo, user, _authorizationTokenProvider, _loggerFactory);
            var mapInfo = await storage.GetMapInfo();
            storage.Dispose();

            var createProjectRequest = new CreateProjectRequest(
                localInfo.ProjectId,
                localInfo.Name,
                color,
                icon ?? 249,
                virtualFolderPath,
                localInfo.SubscriptionId)
            {
                MetaData = MelbevoCloudProjectMetaData.GetSerializedCloudMapMetaData(mapInfo)
            };

            await _cloudProjectManager.CreateProject(createProjectRequest);

            // Read back after creation only to take the server's creation time. If the project
            // cannot be read back, the local current time is used instead.
            var createdCloudProject = await _cloudProjectManager.GetProject(createProjectRequest.Id);

            // The local info is replaced by cloud storage info that keeps the local database path
            // and user. With Mode set to null, the cloud info carries no mode value.
            localInfo = new CloudStorageInfo(
                createProjectRequest.Id,
                createProjectRequest.Name,
                localInfo.SubscriptionId,
                Role.ProjectManager,
                createProjectRequest.Color,
                createProjectRequest.Icon,
                createProjectRequest.Path,
                _authorizationTokenProvider.BackendUri,
                createdCloudProject?.CreatedAt ?? DateTimeOffset.Now,
                createProjectRequest.MetaData)
            {
                Filepath = databasePath,
                UserId = user.Id,
                Mode = null
            };

            // Registered without making it the current project, unlike a plain file import.
            await _projectRegistry.AddOrReplaceStorageInfo(localInfo, false);

            return localInfo;
        }

        /// <summary>
        /// Empty, null or invalid paths all become the root "/". For example null gives "/", and an
        /// invalid path is logged and also gives "/".
        /// </summary>
        private string GetValidVirtualFolderPath(string? virtualFolderPath)
        {
            if (string.IsNullOrEmpty(virtualFolderPath))
            {
                return "/";
            }
            else if (!FolderPathUtilities.IsPathValid(virtualFolderPath))
            {
                _logger.LogWarning($"Virtual folder path {{Path}} was invalid", virtualFolderPath);
                return "/";
            }

            return virtualFolderPath;
        }

        /// <summary>
        /// Returns info unchanged when no cloud project with this ID exists. If one exists and the
        /// user picks Create New, it returns the storage info of a fresh local import under a new
        /// ID. Either way the operations queue of the returned project is rebuilt before returning.
        /// </summary>
        private async Task<LocalStorageInfo?> RecreateProjectForCloudImport(
            DataStorageInspector.ProjectDatabaseInfo databaseInfo,
            LocalStorageInfo info,
            IProgressNotifier progressNotifier)
        {
            var newStorageInfo = info;

            // Check to make sure cloud project doesn't already exist
            try
            {
                var cloudProject = await this._cloudProjectManager.GetProject(info.ProjectId);
                if (cloudProject is not null)
                {
                    this._analytics.TrackEvent("upload-existing-cloud");
                    var question = $"{Resource.ProjectImportService_RecreateProjectForCloudImport_This_project_already_exists_in_the_cloud}" +
                                    $"{Environment.NewLine}{Environment.NewLine}{Resource.ProjectImportService_RecreateProjectForCloudImport_Would_you_like_to_push_this_project_into_the_cloud_again_as_a_separate_new_project_}";

                    // The dialog returns the task of the chosen action. Awaiting it below runs
                    // CreateNewAsync or CancelAsync inside this try block.
                    var result = await BlockingUserNotification.ShowWarning(question, string.Empty, NotificationAction.ForAction(CreateNewAsync, Resource.Create_New, isPrimary: true), NotificationAction.ForAction(CancelAsync, Resource.Cancel, isPrimary: true)).ConfigureAwait(false);
                    await result;
                }
                else
                {
                    // existing cloud project was deleted, recreate it
                    _analytics.TrackEvent("upload-previous-deleted");
                }
            }
            catch (Exception e)
            {
                // Failures from the lookup and from the chosen dialog action, including the cancel
                // exception, are logged here and rethrown unchanged.
                _logger.LogWarning(e, "Failed to check if cloud project exists");
                throw;
            }

            _logger.LogInformation("Operations queue needs to be re-created to push to cloud");
            // Rebuilds the database of newStorageInfo, which is the new copy when Create New was
            // chosen.
            await RecreateProjectWithFullOperationsQueue(databaseInfo, newStorageInfo, progressNotifier);

            return newStorageInfo;

            async Task CreateNewAsync()
            {
                _logger.LogInformation("Updating cloud project ID {ProjectId}", info.ProjectId);
                var existingDirectory = new FilePath(info.Filepath).Parent;
                var expectedDirectory = await _projectRegistry.GetProjectDirectory(info.ProjectId);
                // The file must sit in the directory the registry assigns to this project ID,
                // because that whole directory is deleted once the new copy exists.
                if (!DirectoryPath.IsSamePath(existingDirectory, expectedDirectory, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new InvalidOperationException($"Project directory {existingDirectory} does not match expected project directory {expectedDirectory}");
                }

                // Imports the same database file again under a freshly generated ID, so it gets
                // its own project folder. The new copy also becomes the current project.
                newStorageInfo = await ImportProjectFile(new FilePath(info.Filepath), progressNotifier, FirebaseIDGenerator.GenerateID());
                existingDirectory.DeleteRecursive();
            }

            Task CancelAsync()
            {
                _logger.LogWarning("Aborting cloud project push");
                // Throwing aborts the push, and the exception propagates to the caller of the
                // cloud import.
                throw new OperationCanceledException("Push to cloud aborted");
            }
        }

        /// <summary>
        /// Rebuilds the database in place. The original is renamed to a backup, and a copy with a
        /// full operations queue is written to the original path.
        /// </summary>
        private async Task RecreateProjectWithFullOperationsQueue(
            DataStorageInspector.ProjectDatabaseInfo databaseInfo,
            LocalStorageInfo info,
            IProgressNotifier progressNotifier)
        {
            var existingFileName = Path.GetFileNameWithoutExtension(info.Filepath);
            // For example, a project file named Farm.db gets the backup Farm-backup.db in the same
            // directory.
            var dbBackupPath = Path.Combine(Path.GetDirectoryName(info.Filepath) ?? string.Empty, $"{existingFileName}-backup{Path.GetExtension(info.Filepath)}");
            // The move fails if a file with the backup name already exists, before anything else
            // has changed.
            File.Move(info.Filepath, dbBackupPath);

            try
            {
                // A missing account throws inside the try, so the backup is put back as well.
                var user = await _accountManager.RefreshActiveUserAccount() ?? throw new InvalidOperationException("Need to have a user for this to work");
                var accountProjectUser = new AuthenticatedProjectUser(user, Role.ProjectManager);
                await RecreateOperationsTableAndNotifyProgress(progressNotifier, databaseInfo, dbBackupPath, info.Filepath, accountProjectUser)
                    .ConfigureAwait(false);
            }
            catch
            {
                // On any failure a partly written database is removed and the backup is moved back
                // to the original path before rethrowing. On success this method leaves the backup
                // file in place.
                if (File.Exists(info.Filepath))
                {
                    File.Delete(info.Filepath);
                }

                File.Move(dbBackupPath, info.Filepath);
                throw;
            }
        }

        /// <summary>
        /// Copies or rebuilds a project database into its project folder, opens it, registers it as
        /// the current project and returns the opened storage info. When no projectId is given, a
        /// new one is generated. When no projectFolderPath is given, the registry's directory for
        /// that ID is used.
        /// </summary>
        public async Task<LocalStorageInfo> ImportProjectFile(FilePath filePath, IProgressNotifier progressNotifier, string? projectId = null, string? projectFolderPath = null)
        {
            var userAccount = await _accountManager.RefreshActiveUserAccount();
            var softwareLicense = userAccount?.LicenseAssignments?.FirstOrDefault(x => x.IsSelected);
            // Without an account, the import proceeds as the local user with the unlicensed
            // subscription ID.
            var user = userAccount is not null ? new AuthenticatedProjectUser(userAccount, Role.ProjectManager) : ProjectUser.LocalUser;

            if (string.IsNullOrEmpty(projectId))
            {
                projectId = FirebaseIDGenerator.GenerateID();
            }

            DirectoryPath folder = projectFolderPath is not null ? new DirectoryPath(projectFolderPath) : await _projectRegistry.GetProjectDirectory(projectId);
            // The imported database keeps the source file name, placed inside the project folder.
            FilePath newFilePath = filePath.WithParent(new DirectoryPath(folder));

            if (newFilePath.Exists)
            {
                _logger.LogWarning("Project import path already existed at {Destination}",  newFilePath);
                // An existing file at the destination is moved aside under its name followed by
                // the current time in yyyyMMdd_HHmmss form, so the import never overwrites it.
                await newFilePath.MoveToAsync(newFilePath.Parent, $"{newFilePath.NameWithoutExtension}{DateTime.Now:yyyyMMdd_HHmmss}");
            }

            // Created before the try block, so the failure cleanup can always enumerate it.
            Directory.CreateDirectory(folder);

            progressNotifier.UpdateStatus(Resource.Importing + " " + filePath.NameWithoutExtension);

            try
            {
                var databaseInfo = await DataStorageInspector.GetProjectDatabaseInfo(new FileInfo(filePath));

                // The project name is the database file name without its extension.
                var cloudFolder = Path.GetFileNameWithoutExtension(newFilePath);
                var localInfo = new LocalStorageInfo(
                    cloudFolder,
                    softwareLicense?.SubscriptionId ?? LocalStorageInfo.UnlicensedSubscriptionId,
                    projectId,
                    true,
                    newFilePath,
                    user.Id,
                    databaseInfo.OldDatabaseInfo?.Color ?? databaseInfo.TemplateInfo?.Color,
                    databaseInfo.OldDatabaseInfo?.Icon ?? databaseInfo.TemplateInfo?.Icon,
                    folderPath: projectFolderPath)
                {
                    StorageType = databaseInfo.DatabaseType,
                };

                switch (databaseInfo.DatabaseType)
                {
                    case StorageType.OperationsQueue:
                        _logger.LogInformation($"Copying database file {filePath.Name}");
                        // A complete operations table is copied as is, with overwrite off.
                        // Otherwise the database is rebuilt into the destination with a full
                        // operations queue.
                        if (databaseInfo.OperationsTableIsComplete == true)
                        {
                            await filePath.CopyToAsync(newFilePath, overwrite: false).ConfigureAwait(false);
                        }
                        else
                        {
                            await RecreateOperationsTableAndNotifyProgress(
                                    progressNotifier,
                                    databaseInfo,
                                    filePath,
                                    newFilePath,
                                    user)
                                .ConfigureAwait(false);
                        }

                        break;
                    // Throwing here goes through the general catch below, so the destination and
                    // an empty folder are cleaned up.
                    case StorageType.Sqlite:
                        throw new NotSupportedException("The project is not supported");
                    // Other storage types are not copied here, and the storage is opened from the
                    // info alone.
                    default:
                        break;
                }

                // The storage is disposed when the method returns. Its StorageInfo, filled in by
                // Open, is what gets registered and returned.
                using var storage = new DataStorage(_logger);

                await storage.Open(localInfo, user).ConfigureAwait(false);
                await _projectRegistry.AddOrReplaceStorageInfo(storage.StorageInfo, makeCurrentProject: true);

                await ToastNotification.ShowSuccess(string.Format(Resource.MapProjectImportService_Successfully_imported__0_, localInfo.Name));

                return storage.StorageInfo;
            }
            catch (OperationCanceledException)
            {
                // On cancellation only the destination file is removed, and the folder is left in
                // place.
                newFilePath.TryDelete();
                // user aborted the import
                throw;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to import project {ProjectPath}", filePath);
                // Other failures are logged, the imported file is removed and the project folder
                // is removed if it is then empty, before rethrowing.
                newFilePath.TryDelete();
                // The folder is deleted only when nothing else is in it, so files already in an
                // existing project folder are kept.
                if (!Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
                throw;
            }
        }

        private async Task RecreateOperationsTableAndNotifyProgress(IProgressNotifier progressNotifier, DataStorageInspector.ProjectDatabaseInfo sourceDbInfo, string sourceDbPath, string destinationDbPath, IProjectUser projectUser)
        {
            // Converts the copier's completed and total counts into a progress ratio on the
            // notifier.
            void UpdateProgress(DatabaseCopyProgressInformation progressInfo) => progressNotifier.UpdateProgress(Progress.FromRatio(progressInfo.Completed, progressInfo.Total));

            // A source with no template info gets a template named after its file name without
            // extension.
            var databaseCopyInformation = new DatabaseCopyInformation(sourceDbPath, destinationDbPath, sourceDbInfo.TemplateInfo ?? new TemplateInfo(Path.GetFileNameWithoutExtension(sourceDbPath)), projectUser);
            // Runs the copy on the thread pool. The same cancellation token is passed both to the
            // copy itself and to Task.Run, so a cancellation that comes before the copy starts
            // skips it.
            await Task.Run(
                async () =>
                {
                    await DbCopyService.CopyDBAndRecreateTheOperationsQueue(
                        databaseCopyInformation,
                        10000,
                        _logger,
                        progressNotifier.CancellationToken,
                        UpdateProgress);
                },
                progressNotifier.CancellationToken);
        }
    }
}
