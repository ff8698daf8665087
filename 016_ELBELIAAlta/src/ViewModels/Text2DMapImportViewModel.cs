using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels.Helpers;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Storage.Map;
using System;
using System.Threading;
using System.Threading.Tasks;
using IView = DorneBex.Mvvm.IView;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// View model for importing 2D text maps.
/// </summary>
public class Text2DMapImportViewModel : ImportViewModel
{
    /// <summary>
    /// Kept so each Load call can build a logger for the MapImport it creates.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Assigned by Load; StartImport and Proceed read it, so Load must run first for the current
    /// file.
    /// </summary>
    private MapImport _importer = null!;

    /// <summary>
    /// Initializes a new instance of the <see cref="Text2DMapImportViewModel"/> class.
    /// </summary>
    /// <param name="parent">The parent view model.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    public Text2DMapImportViewModel(ImportMapViewModel parent, ILoggerFactory loggerFactory) : base(parent, loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    /// Determines whether the import can proceed based on configuration.
    /// </summary>
    /// <returns>True if the import can proceed; otherwise, false.</returns>
    public override bool CanProceed()
    {
        return ValidateConfiguration();
    }

    /// <summary>
    /// Loads the specified file for import.
    /// </summary>
    /// <param name="filePath">The path of the file to load.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task Load(FilePath filePath)
    {
        // A fresh importer per file keeps MapInfo from one file out of the next.
        _importer = new MapImport(_loggerFactory.CreateLogger<MapImport>())
        {
            Type = MapImport.ImportType.TwoDimensional,
            ImportFile = filePath
        };

        // This progress message covers only reading the file's details; StartImport shows its own,
        // cancellable one.
        await using var msg = await ProgressMessage.ShowAsync().ConfigureAwait(false);

        try
        {
            // File inspection runs off the calling thread so the progress display stays
            // responsive.
            await Task.Run(_importer.GetImportFileInfo).ConfigureAwait(false);

            // Smart import skips the form and imports at once, but only when the configuration
            // validates.
            if (Parent.IsSmartImport && CanProceed())
            {
                await StartImport(filePath).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // On failure the error is logged and shown, then the next file is loaded so one bad
            // file does not stop a batch.
            Logger.LogError(ex);
            _ = await UserNotification.ShowError(string.Format(Properties.Resource.FailedToImportMapErrorFormat, ex.Message), Properties.Resource.Import_Failed).ConfigureAwait(false);
            // Continue with other files
            await Parent.AdvanceToNextImportFile().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Asynchronously proceeds with the import process for the specified file.
    /// </summary>
    /// <param name="importFile">The file to be imported.</param>
    /// <returns>A task that represents the asynchronous import operation. The task result is true if the import process
    /// successfully start; otherwise, false.</returns>
    public override async Task<bool> Proceed(FilePath importFile)
    {
        // Always reports true once StartImport returns, because StartImport handles its own
        // failures.
        await StartImport(importFile).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Creates a new view instance.
    /// </summary>
    /// <returns>The created view instance.</returns>
    protected override IView CreateView() => ViewFactory.CreateView<Text2DMapImportView>();

    private async Task StartImport(FilePath filePath)
    {
        using var cancellationTokenSource = new CancellationTokenSource();

        // The token source is passed so the user can cancel; it is disposed only after the message
        // is.
        await using var msg = await ProgressMessage.ShowAsync(string.Format(Properties.Resource.ImportingFormat, filePath), null, true, cancellationTokenSource).ConfigureAwait(false);

        try
        {
            await Task.Run(async () =>
            {
                // Name and description are copied from the form just before the request is built,
                // so later edits are included.
                _importer.MapInfo.Name = MapName.Trim();
                _importer.MapInfo.Description = Description;

                var createMapRequest = Parent.BuildCreateMapRequest(_importer.MapInfo, msg, (storage, progress) => _importer.ImportTwoDimensionalMap(storage, progress));

                var info = await Parent.MapProjectManager.CreateNewMap(createMapRequest).ConfigureAwait(false);

                // Only maps that were created are recorded as completed imports.
                Parent.AddCompletedImport(info);

                await ToastNotification.ShowSuccess(
                    message: string.Format(Properties.Resource.ImportSuccessfulFormat, _importer.MapInfo.Name),
                    title: Properties.Resource.MapImportComplete).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex);
            _ = await UserNotification.ShowError(string.Format(Properties.Resource.FailedToImportMapErrorFormat, ex.Message), Properties.Resource.Import_Failed).ConfigureAwait(false);
        }

        // Runs after success or failure, so the import always advances to the next file.
        await Parent.AdvanceToNextImportFile().ConfigureAwait(false);
    }

}
