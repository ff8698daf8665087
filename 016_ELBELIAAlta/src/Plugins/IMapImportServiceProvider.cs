using DorneBex.Core.IO;
using ELBELIA.Alta.ViewModels.Maps;
using FileFilter = ELBELIA.Plugins.Services.FileFilter;

namespace ELBELIA.Alta.Plugins;

/// <summary>
/// A service that turns files of some types into maps through an import view model.
/// </summary>
public interface IMapImportServiceProvider
{
    /// <summary>
    /// Whether the service takes the file; among several that do, the lowest rank wins.
    /// </summary>
    bool CanImportFileType(FilePath filePath, out int serviceRank);

    FileFilter[] GetSupportedFileFilters();

    /// <summary>
    /// Reads the file and returns the view model that finishes its import.
    /// </summary>
    Task<ImportViewModel> Load(FilePath filePath, ImportMapViewModel parent, MapImportArguments arguments);
}
