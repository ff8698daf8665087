/*
 * Offers an import provider that claims text map files and hands the actual loading to a
 * Text2DMapImportViewModel. Callers ask CanImportFileType first and use the returned rank to
 * choose among providers. They then call Load, which builds the view model from the import
 * arguments and awaits its file load before returning it.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Maps;
using DorneBex.Core.IO;
using Microsoft.Extensions.Logging;
using FileFilter = ELBELIA.Plugins.Services.FileFilter;

namespace ELBELIA.Alta.Builtins;

/// <summary>
/// Service to handle map imports for 2D text map files.
/// </summary>
public class BuiltIn2DMapImportService : IMapImportServiceProvider
{
    // Injected services
    private readonly ILoggerFactory _loggerFactory;

    public BuiltIn2DMapImportService(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    /// <inheritdoc />
    public bool CanImportFileType(FilePath filePath, out int serviceRank)
    {
        // A missing or blank extension is rejected with the worst possible rank, int.MaxValue.
        if (String.IsNullOrWhiteSpace(filePath.Extension))
        {
            serviceRank = int.MaxValue;
            return false;
        }

        // Only a txt extension is accepted, with rank 1.
        if (filePath.HasExtension("txt"))
        {
            serviceRank = 1;
            return true;
        }

        // Any other extension gets the same rejection as a blank one.
        serviceRank = int.MaxValue;
        return false;
    }

    /// <inheritdoc />
    public FileFilter[] GetSupportedFileFilters()
    {
        return
        [
            new FileFilter("Text Files (*.txt)", ["*.txt"])
        ];
    }

    /// <inheritdoc />
    public async Task<ImportViewModel> Load(FilePath filePath, ImportMapViewModel parent, MapImportArguments arguments)
    {
        var viewModel = new Text2DMapImportViewModel(parent, _loggerFactory)
        {
            MapName = arguments.Name,
            Description = arguments.Description
        };

        // The view model is returned only after its file has finished loading.
        await viewModel.Load(filePath).ConfigureAwait(false);

        return viewModel;
    }
}
