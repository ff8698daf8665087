/*
 * Offers CSV map import. It claims files whose extension is csv with rank 1 and supplies a
 * matching file-picker filter. For a chosen file it builds a CSV import view model, seeded with
 * the caller's map name and description, and returns it only after the view model's own load has
 * finished.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using FileFilter = ELBELIA.Plugins.Services.FileFilter;

namespace ELBELIA.Alta.Builtins;

public class BuiltInCsvImportService : IMapImportServiceProvider
{
    private readonly ILoggerFactory _loggerFactory;

    public BuiltInCsvImportService(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    public bool CanImportFileType(FilePath filePath, out int serviceRank)
    {
        // A blank extension and any extension other than csv both answer false with rank
        // int.MaxValue, so only csv files get rank 1.
        if (string.IsNullOrWhiteSpace(filePath.Extension))
        {
            serviceRank = int.MaxValue;
            return false;
        }

        if (filePath.HasExtension("csv"))
        {
            serviceRank = 1;
            return true;
        }

        serviceRank = int.MaxValue;
        return false;
    }

    public FileFilter[] GetSupportedFileFilters()
        => new[] { new FileFilter("CSV Files (*.csv)", new[] { "*.csv" }) };

    public async Task<ImportViewModel> Load(FilePath filePath, ImportMapViewModel parent, MapImportArguments arguments)
    {
        var viewModel = new CsvMapImportViewModel(parent, _loggerFactory)
        {
            MapName = arguments.Name,
            Description = arguments.Description,
        };

        // Because of ConfigureAwait(false), the code after the await may resume off the caller's
        // thread.
        await viewModel.Load(filePath).ConfigureAwait(false);
        return viewModel;
    }
}
