// Stands in for DorneBex.DataSync.ProjectRegistry (the maker's data sync library): the device's project list, kept in a JSON file beside the project folders.
using DorneBex.Core.IO;
using Newtonsoft.Json;

namespace DorneBex.DataSync;

public sealed class ProjectRegistry : IProjectRegistry
{
    public const string RegistryFileName = "projects.json";
    public const string ProjectFileExtension = ".db";

    private readonly DirectoryPath _root;
    private readonly SemaphoreSlim _lock = new(1, 1);

    /// <param name="root">The folder holding the registry file and one folder per project.</param>
    public ProjectRegistry(DirectoryPath root)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
    }

    /// <summary>
    /// No one is signed in to the cloud service here, so it has listed no projects.
    /// </summary>
    public IReadOnlyList<CloudStorageInfo> CachedCloudProjects { get; } = [];

    public string? CurrentProjectId => Read().CurrentProjectId;

    public async Task<IReadOnlyList<LocalStorageInfo>> GetProjects()
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            return Read().Projects.Select(p => p.ToStorageInfo()).ToList();
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task<LocalStorageInfo?> FindProject(string projectId) =>
        (await GetProjects().ConfigureAwait(false)).FirstOrDefault(p => p.ProjectId == projectId);

    public Task AddOrReplaceStorageInfo(LocalStorageInfo storageInfo, bool makeCurrentProject)
    {
        ArgumentNullException.ThrowIfNull(storageInfo);
        return Change(file =>
        {
            file.Projects.RemoveAll(p => p.ProjectId == storageInfo.ProjectId);
            file.Projects.Add(Entry.From(storageInfo));
            if (makeCurrentProject)
            {
                file.CurrentProjectId = storageInfo.ProjectId;
            }
        });
    }

    public Task RemoveProject(string projectId) => Change(file =>
    {
        file.Projects.RemoveAll(p => p.ProjectId == projectId);
        if (file.CurrentProjectId == projectId)
        {
            file.CurrentProjectId = null;
        }
    });

    public Task<DirectoryPath> GetProjectDirectory(string projectId)
    {
        if (string.IsNullOrWhiteSpace(projectId) || projectId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException("The project id cannot name a folder", nameof(projectId));
        }

        return Task.FromResult(_root.Combine(projectId));
    }

    public string GetProjectFileName(string projectName) => projectName + ProjectFileExtension;

    private FilePath RegistryPath => _root.CombineWithFilePath(RegistryFileName);

    private RegistryFile Read() =>
        RegistryPath.Exists ? JsonConvert.DeserializeObject<RegistryFile>(File.ReadAllText(RegistryPath)) ?? new RegistryFile() : new RegistryFile();

    private async Task Change(Action<RegistryFile> change)
    {
        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            var file = Read();
            change(file);
            _root.Touch();
            // Written aside and moved over, so a crash never leaves half a registry.
            var temporary = RegistryPath.FullPath + ".tmp";
            await File.WriteAllTextAsync(temporary, JsonConvert.SerializeObject(file, Formatting.Indented)).ConfigureAwait(false);
            File.Move(temporary, RegistryPath, overwrite: true);
        }
        finally
        {
            _lock.Release();
        }
    }

    private sealed class RegistryFile
    {
        public string? CurrentProjectId { get; set; }

        public List<Entry> Projects { get; set; } = [];
    }

    private sealed class Entry
    {
        public string Name { get; set; } = string.Empty;
        public string SubscriptionId { get; set; } = string.Empty;
        public string ProjectId { get; set; } = string.Empty;
        public bool IsLocal { get; set; }
        public string Filepath { get; set; } = string.Empty;
        public string UserId { get; set; } = string.Empty;
        public string? Color { get; set; }
        public int? Icon { get; set; }
        public string? FolderPath { get; set; }
        public Uri? BackendUri { get; set; }
        public StorageType StorageType { get; set; }
        public StorageMode? Mode { get; set; }

        public static Entry From(LocalStorageInfo info) => new()
        {
            Name = info.Name, SubscriptionId = info.SubscriptionId, ProjectId = info.ProjectId, IsLocal = info.IsLocal,
            Filepath = info.Filepath, UserId = info.UserId, Color = info.Color, Icon = info.Icon, FolderPath = info.FolderPath,
            BackendUri = info.BackendUri, StorageType = info.StorageType, Mode = info.Mode,
        };

        public LocalStorageInfo ToStorageInfo() =>
            new(Name, SubscriptionId, ProjectId, IsLocal, Filepath, UserId, Color, Icon, FolderPath, BackendUri) { StorageType = StorageType, Mode = Mode };
    }
}
