/*
 * Shows Windows open, save and folder pickers from a WPF app and turns the user's choice into a
 * FilePath or DirectoryPath. Each public method keeps a progress message up while it runs, builds
 * and shows its picker inside a callback run through the application dispatcher, and binds the
 * picker to the process main window. A cancelled dialog, or an exception that is logged and
 * swallowed, gives the caller null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Services;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace ELBELIA.Alta;

[Injectable<IFilePickerService>(InjectAs.Singleton)]
public sealed class WpfFilePickerService : IFilePickerService
{
    private readonly IAsyncApplicationServiceProvider _application;
    private readonly ILogger _logger;

    public WpfFilePickerService(IAsyncApplicationServiceProvider application, ILogger<WpfFilePickerService> logger)
    {
        _application = application ?? throw new ArgumentNullException(nameof(application));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<FilePath> PickFile(string pickerTitle, params FilePickerFilter[] filters)
    {
        // The progress message is disposed when the method returns, after the dispatcher work has
        // finished, including when an exception was caught.
        await using var _ = await ProgressMessage.ShowAsync().ConfigureAwait(false);

        // Stays null if the user cancels or the dispatcher call throws before the assignment; the
        // null-forgiving operator hides this from the declared return type.
        FilePath selectedPath = null!;

        try
        {
            await _application.Dispatcher.Invoke(async () =>
            {
                var picker = new FileOpenPicker
                {
                    ViewMode = PickerViewMode.List,
                    SuggestedStartLocation = PickerLocationId.Downloads
                };

                // Must run before the picker is shown, because a WinRT picker in a desktop app
                // needs an owner window handle.
                InitializeWithWindow(picker);

                // A whole filter is dropped if any one of its extensions contains '*', so a filter
                // with "png" and "*" is removed entirely. Reassigning the parameter leaves the
                // caller's array untouched.
                filters = [.. filters.Where(f => !f.Extensions.Any(e => e.Contains('*')))];

                if (filters.Length == 0)
                {
                    // This is also the path taken when no filters were passed at all.
                    picker.FileTypeFilter.Add("*");
                }
                else
                {
                    // Extensions are given without a dot, so "png" becomes ".png". Distinct adds
                    // an extension listed by two filters only once.
                    filters.SelectMany(f => f.Extensions).Select(e => $".{e}").Distinct().ForEach(e => picker.FileTypeFilter.Add(e));
                }

                var selected = await picker.PickSingleFileAsync();

                // The picker returns null when the user cancels.
                selectedPath = selected is null ? null! : new FilePath(selected.Path);
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred during user file picking");
        }

        return selectedPath;
    }

    public async Task<FilePath> SelectOutputFile(string suggestedFileName, params FilePickerFilter[] filters)
    {
        await using var _ = await ProgressMessage.ShowAsync().ConfigureAwait(false);

        FilePath selectedFile = null!;

        try
        {
            await _application.Dispatcher.Invoke(async () =>
            {
                var picker = new FileSavePicker
                {
                    SuggestedFileName = suggestedFileName,
                    SuggestedStartLocation = PickerLocationId.DocumentsLibrary
                };

                InitializeWithWindow(picker);

                // Each remaining filter becomes its own named choice. Unlike PickFile, extensions
                // are not merged across filters.
                filters.Where(f => !f.Extensions.Any(e => e.Contains('*'))).ForEach(f => picker.FileTypeChoices.Add(f.Name, f.Extensions.Select(e => $".{e}").ToList()));

                // FileSavePicker requires at least one file type choice; "." allows any name when
                // no usable filter remains.
                if (picker.FileTypeChoices.Count == 0)
                {
                    picker.FileTypeChoices.Add("All files", new List<string> { "." });
                }

                var selected = await picker.PickSaveFileAsync();

                selectedFile = selected is null ? null! : new FilePath(selected.Path);
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred during user file picking");
        }

        return selectedFile;
    }

    public async Task<DirectoryPath> SelectDirectory(string suggestedDirectoryName)
    {
        await using var _ = await ProgressMessage.ShowAsync().ConfigureAwait(false);

        DirectoryPath selectedDirectory = null!;

        try
        {
            await _application.Dispatcher.Invoke(async () =>
            {
                var picker = new FolderPicker
                {
                    SuggestedStartLocation = PickerLocationId.DocumentsLibrary
                };

                // A FolderPicker needs at least one file type filter before it can be shown.
                picker.FileTypeFilter.Add("*");

                InitializeWithWindow(picker);

                var selected = await picker.PickSingleFolderAsync();

                // A cancelled dialog leaves the result null.
                selectedDirectory = selected is null ? null! : new DirectoryPath(selected.Path);
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred during user file picking");
        }

        return selectedDirectory;
    }

    /// <summary>
    /// Uses the handle of the current process's main window as the dialog owner.
    /// </summary>
    private static void InitializeWithWindow(object picker) => WinRT.Interop.InitializeWithWindow.Initialize(picker, Process.GetCurrentProcess().MainWindowHandle);
}
