/*
 * Imports an Esri Shapefile as a new map, in two stages. Load reads the file and picks a field
 * region group. StartImport then extracts map info for that group and hands the parent a deferred
 * import step that writes into map storage. Load must run first: it creates the cancellation token
 * source that the import, its progress message and CancelImport all share. IsBusy marks a running
 * import, and while it is set OnClose keeps the view open and asks whether to cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.Views;
using Juniper.ArcGIS.Shapefile;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IView = DorneBex.Mvvm.IView;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// ViewModel for importing a Esri Shapefile and converting it into a map.
    /// </summary>
    public partial class ShpMapImportViewModel : ImportViewModel
    {
        private readonly ShpMapImporter _importer;

        /// <summary>
        /// Created anew in Load for each file, so cancelling one file never carries over to the
        /// next.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        [ObservableProperty]
        private IReadOnlyList<string> _fieldRegionGroupIds;

        [ObservableProperty]
        private bool _fileContainsGroupIds;

        [ObservableProperty]
        private bool _isBusy;

        [ObservableProperty]
        private string _selectedFieldRegionGroupId;

        public ShpMapImportViewModel(ImportMapViewModel parent, ILoggerFactory loggerFactory) : base(parent, loggerFactory)
        {
            _importer = new ShpMapImporter(loggerFactory.CreateLogger<ShpMapImporter>());
        }

        public override bool CanProceed()
        {
            return ValidateConfiguration();
        }

        protected override IView CreateView()
        {
            return ViewFactory.CreateView<ShpMapImportView>();
        }

        private void CancelImport()
        {
            _cancellationTokenSource?.Cancel();
        }

        public override void OnClose(CancelEventArgs cancelArgs)
        {
            base.OnClose(cancelArgs);

            if (IsBusy)
            {
                // Closing stays blocked whatever the user answers. Only Yes cancels the token, and
                // the view can close once the import unwinds and IsBusy clears.
                cancelArgs.Cancel = true;
                UserNotificationPost.SendWarning(Resource.FirmwareUpdatingViewModel_OnCancel_Are_you_sure_you_want_to_stop_this_map_creation_, Resource.CancelMapImportCaption, NotificationAction.ForAction(CancelImport, Resource.Yes, isDefault: true), NotificationAction.NoOp(Resource.No));
            }
        }

        public override async Task<bool> Proceed(FilePath importFile)
        {
            await StartImport(importFile).ConfigureAwait(false);

            // Returns true even after a failed import, because StartImport has already reported
            // the error and moved on.
            return true;
        }

        private async Task StartImport(FilePath filePath)
        {
            using var progressMessage = await ProgressMessage.ShowAsync(null, null, true, _cancellationTokenSource).ConfigureAwait(false);

            IsBusy = true;

            try
            {
                // The selected key is a name, and the importer maps it to the group id that the
                // later calls use. The lookup sits inside the try, so a missing key is reported
                // like any other import failure.
                var groupId = _importer.FieldRegionGroupNameAndIds[SelectedFieldRegionGroupId];

                var mapInfo = await _importer.ExtractMapInfo(filePath, groupId, MapName, _cancellationTokenSource.Token).ConfigureAwait(false);

                // The import delegate is deferred. The parent calls it with the map storage and
                // progress notifier it creates, and it uses the same token, so cancelling from
                // OnClose also stops it.
                var createRequest = Parent.BuildCreateMapRequest(mapInfo, progressMessage, (mapStorage, progressNotifier) => _importer.Import(filePath, groupId, mapStorage, progressNotifier, _cancellationTokenSource.Token));

                var id = await Parent.MapProjectManager.CreateNewMap(createRequest).ConfigureAwait(false);

                Parent.AddCompletedImport(id);

                await ToastNotification.ShowSuccess(string.Format(Resource.ImportSuccessfulFormat, mapInfo.Name), Resource.MapImportComplete).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
                await UserNotification.ShowError(string.Format(Resource.FailedToImportMapErrorFormat, ex.Message), Resource.Import_Failed).ConfigureAwait(false);
            }

            // Reached after both success and a handled failure, so the busy flag is always cleared
            // before moving on.
            IsBusy = false;

            // Moves to the next queued file whatever the outcome.
            await Parent.AdvanceToNextImportFile().ConfigureAwait(false);
        }

        public async Task Load(FilePath filePath)
        {
            // Disposes the previous file's token source before replacing it, so earlier
            // cancellations do not leak into this load.
            _cancellationTokenSource?.Dispose();

            _cancellationTokenSource = new CancellationTokenSource();

            using var progressMessage = await ProgressMessage.ShowAsync(null, null, true, _cancellationTokenSource).ConfigureAwait(false);

            try
            {
                await _importer.ReadFile(filePath, _cancellationTokenSource.Token).ConfigureAwait(false);

                FieldRegionGroupIds = _importer.FieldRegionGroupNameAndIds.Keys.ToList();

                // Skips null or empty names and takes the first usable one; with a single empty
                // name the file is treated as having no group ids.
                string firstValidField = FieldRegionGroupIds.FirstOrDefault(groupId => !string.IsNullOrEmpty(groupId));

                if (!string.IsNullOrEmpty(firstValidField))
                {
                    // Set only when a usable name exists; it is not cleared here otherwise.
                    FileContainsGroupIds = true;
                    SelectedFieldRegionGroupId = firstValidField;
                }
                
                // Smart import skips the user's confirmation and starts at once if the automatic
                // selection passes validation.
                if (Parent.IsSmartImport && CanProceed())
                {
                    await StartImport(filePath).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);

                await UserNotification.ShowError(string.Format(Resource.FailedToImportMapErrorFormat, ex.Message), Resource.Import_Failed).ConfigureAwait(false);

                // On a read failure the file is skipped and the queue advances, because
                // StartImport was never reached to do so.
                await Parent.AdvanceToNextImportFile().ConfigureAwait(false);
            }
        }
    }
}
