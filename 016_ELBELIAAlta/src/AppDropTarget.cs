using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using GongSolutions.Wpf.DragDrop;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta.Properties;
using AsyncAwaitBestPractices;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Tells Windows which files Alta can handle being dragged onto the window.
    /// First checks to see if a dialog is head handling the drop.
    /// </summary>
    internal class AppDropTarget : IDropTarget
    {
        private readonly IShareService _shareService;
        private readonly IViewPresenter _viewPresenter;

        public AppDropTarget(IShareService importFlowSelector, IViewPresenter viewPresenter)
        {
            // Only the share service is null-checked; a null view presenter fails later, on the
            // first drag.
            _shareService = importFlowSelector ?? throw new ArgumentNullException(nameof(importFlowSelector));
            _viewPresenter = viewPresenter;
        }

        public void DragEnter(IDropInfo dropInfo)
        {
            var dropFile = GetDropFilePath(dropInfo);
            if (dropFile?.Exists == true)
            {
                var handleability = DetectShareHandleability(dropFile);
                dropInfo.Effects = GetEffectsForHandleability(handleability);
            }
            else 
            {
                // NotHandled lets the drag go on to other targets when the data is not an existing
                // single file.
                dropInfo.NotHandled = true;
            }
        }

        private DragDropEffects GetEffectsForHandleability(ShareHandleability handleability)
            => handleability == ShareHandleability.CannotHandle ? DragDropEffects.None : DragDropEffects.Copy;

        /// <summary>
        /// Peeks down to see if any of the tops of the stack can handle this drop.
        /// </summary>
        private ShareHandleability DetectShareHandleability(FilePath dropFile)
        {
            // An open notification blocks every drop, even when a dialog could take the file.
            if (_viewPresenter.NotificationContent != null)
            {
                return ShareHandleability.CannotHandle;
            }

            // A dialog or screen that takes file drops is assumed able to handle the file, so the
            // share service is not asked.
            if (_viewPresenter.DialogContent is IFileDropHandler || _viewPresenter.Content is IFileDropHandler)
            {
                return ShareHandleability.ForegroundHandle;
            }

            return _shareService.DetermineShareHandleability(dropFile);
        }

        public void DragOver(IDropInfo dropInfo)
        {
            var dropFile = GetDropFilePath(dropInfo);
            if (dropFile?.Exists == true)
            {
                var handleability = DetectShareHandleability(dropFile);
                dropInfo.Effects = GetEffectsForHandleability(handleability);
            }
            else 
            {
                dropInfo.NotHandled = true;
            }
        }

        public void DragLeave(IDropInfo dropInfo)
        {
            // Not needed
        }

        /// <summary>
        /// Peeks down to see if any of the tops of the stack can handle this drop. If not, drops it on the import screen.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            var dropFile = GetDropFilePath(dropInfo);
            if (dropFile?.Exists != true)
            {
                dropInfo.NotHandled = true;
                return;
            }

            // Dialog given an opportunity to handle the file first.
            if (_viewPresenter.DialogContent is IFileDropHandler dialogHandler && dialogHandler.Drop(dropInfo, dropFile))
            {
                return;
            }
            if (_viewPresenter.Content is IFileDropHandler primaryContentHandler && primaryContentHandler.Drop(dropInfo, dropFile))
            {
                return;
            }

            if (_shareService.DetermineShareHandleability(dropFile) == ShareHandleability.CannotHandle)
            {
                dropInfo.NotHandled = true;
                return;
            }

            // Invokes this in another thread, so the active drag operation ends without disruption. (Otherwise drag operation dies
            // with exception thrown in legacy data synchronizer.)
            Task.Run(async () =>
            {
                try
                {
                    // The stream stays open until HandleSharedFile finishes, so the handler may
                    // read it asynchronously.
                    await using Stream stream = File.OpenRead(dropFile);
                    var file = new SharedFile(new Uri(dropFile, UriKind.Absolute), null, dropFile.Name, stream);

                    await _shareService.HandleSharedFile(file, ShareAction.Import).ConfigureAwait(false);
                }
                catch
                {
                    await ToastNotification.ShowError(Resource.AppDropTarget_Drop_Something_went_wrong_while_importing_the_file);
                    // Rethrown after the toast so SafeFireAndForget still sees the failure.
                    throw;
                }
            }).SafeFireAndForget();
        }

        private static string[] ExtractFileDropData(IDataObject dataObject)
        {
            // FileDrop data is usually a string array, but a single string is accepted too;
            // anything else counts as no files.
            var fileDropData = dataObject.GetData(DataFormats.FileDrop);

            return fileDropData switch
            {
                string[] stringData => stringData,
                string stringFile => new[] { stringFile },
                _ => Array.Empty<string>()
            };
        }

        private static FilePath? GetDropFilePath(IDropInfo dropInfo)
        {
            string? dropData = dropInfo.Data switch
            {
                IDataObject dataObject when dataObject.GetDataPresent(DataFormats.FileDrop) =>
                    ExtractFileDropData(dataObject).FirstOrDefault(),
                string file => file,
                _ => null,
            };

            // Empty data or an invalid path gives null, which callers treat as an unhandled drop.
            if (string.IsNullOrEmpty(dropData) || !DirectoryPath.ValidatePath(dropData, out _))
            {
                return null;
            }

            return new FilePath(dropData);
        }
    }
}
