using System.IO;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.Mvvm;

namespace ELBELIA.Alta;

/// <summary>
/// Brings project files into the device's project list, and local projects into the cloud.
/// </summary>
public interface IMapProjectImportService
{
    Task<MapProjectIdentifier?> ImportProjectFromFile(FilePath filePath, IProgressNotifier progressNotifier);

    Task<MapProjectIdentifier?> ImportMapProjectFromStream(string fileName, Stream stream, IProgressNotifier progressNotifier);

    Task<MapProjectIdentifier?> ImportProjectToCloud(LocalStorageInfo info, IProgressNotifier progressNotifier);

    Task<LocalStorageInfo> ImportProjectFile(FilePath filePath, IProgressNotifier progressNotifier, string? projectId = null, string? projectFolderPath = null);
}
