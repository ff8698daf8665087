using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Maps;
using DorneBex.Core.IO;
using Microsoft.Extensions.Logging;
using FileFilter = ELBELIA.Plugins.Services.FileFilter;

namespace ELBELIA.Alta.Builtins;

/// <summary>
/// A map import service for basic SHP shape files.
/// </summary>
public class BuiltInShpImportService : IMapImportServiceProvider
{
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="BuiltInShpImportService"/> class.
    /// </summary>
    /// <param name="loggerFactory">The logger factory to create internal loggers from.</param>
    public BuiltInShpImportService(ILoggerFactory loggerFactory)
    {
        // The factory is held for the service's lifetime so every imported map can create its own
        // loggers from it.
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    /// <summary>
    /// Tests whether this plugin can import the given file.
    /// </summary>
    /// <param name="filePath">The path to the relevant file.</param>
    /// <param name="serviceRank">Outputs a rank value indicating how prefered this service is for this task in the event of multiple providers.</param>
    /// <returns>A value indcating whether or not the plugin can import the given file.</returns>
    public bool CanImportFileType(FilePath filePath, out int serviceRank)
    {
        // Any extension other than "shp" (matched through HasExtension) is rejected with the worst
        // rank, int.MaxValue.
        switch (filePath.Extension)
        {
            // An empty or whitespace extension usually means a folder, which this provider cannot
            // import.
            case var extension when string.IsNullOrWhiteSpace(extension): // We're currently unable to nest mapping plugins, so no folders.
            {
                serviceRank = int.MaxValue;
                return false;                
            }
            case var _ when filePath.HasExtension("shp"):
            {
                // A rank of 1 is the most preferred value this service hands out, so a lower rank
                // wins when several providers accept the file.
                serviceRank = 1;
                return true;
            }
            default:
            {
                serviceRank = int.MaxValue;
                return false;
            }
        }
    }

    /// <summary>
    /// Retrieves the file filters for opening a file dialog.
    /// </summary>
    /// <returns>An array of relevant file filters.</returns>
    public FileFilter[] GetSupportedFileFilters()
    {
        return [
            new FileFilter("SHP Files (*.shp)", "*.shp")
        ];
    }

    /// <summary>
    /// Loads the relevant file and creates an import view model.
    /// </summary>
    /// <param name="filePath">The path to the file to import from.</param>
    /// <param name="parent">The parent import view model.</param>
    /// <param name="arguments">Additional map preferences.</param>
    /// <returns>An import view model for an SHP.</returns>
    public async Task<ImportViewModel> Load(FilePath filePath, ImportMapViewModel parent, MapImportArguments arguments)
    {
        var viewModel = new ShpMapImportViewModel(parent, _loggerFactory)
        {
            MapName = arguments.Name,
            Description = arguments.Description,
        };
    
        // Name and description are set before loading, so the view model holds them while the file
        // is read.
        await viewModel.Load(filePath).ConfigureAwait(false);
        return viewModel;
    }
}
