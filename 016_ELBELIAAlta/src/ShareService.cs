using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Maps;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

// ReSharper disable StructuredMessageTemplateProblem

namespace ELBELIA.Alta;

/// <summary>
/// A service with different methods for sharing files to and from Melbevo.
/// </summary>
[Injectable<IShareService>(InjectAs.ForwardSingleton)]
[Injectable(InjectAs.Singleton)]
public class ShareService : IShareService {
	#region Public Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ShareService"/> class.
	/// </summary>
	/// <exception cref="ArgumentNullException">
	/// Thrown when one or more arguments are null.
	/// </exception>
	public ShareService(
		IMapProjectImportService mapProjectImportService, MelbevoPaths melbevoPaths, IViewNavigation viewNavigation,
		ILogger<ShareService> logger) {
		this._mapProjectImportService = mapProjectImportService ?? throw new ArgumentNullException(nameof(mapProjectImportService));
		this._melbevoPaths = melbevoPaths ?? throw new ArgumentNullException(nameof(melbevoPaths));
		this._viewNavigation = viewNavigation ?? throw new ArgumentNullException(nameof(viewNavigation));
		this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Handles a <see cref="SharedFile"/> to Melbevo.
	/// </summary>
	/// <param name="file">The file that was shared.</param>
	/// <param name="shareAction">The type of share action by which the file was sent.</param>
	public Task HandleSharedFile(SharedFile file, ShareAction shareAction) {
		// Only Map and View share actions go on to be processed; any other action completes at
		// once without touching the file.
		switch (shareAction) {
			case ShareAction.Map:
			case ShareAction.View:
				break;
			default:
				return Task.CompletedTask;
		}

		// Files without a Melbevo project extension are dropped here, so HandleProjectFile only ever
		// sees project files.
		if (!MelbevoPaths.MapProjectFile.MatchesExtension(file.FileName)) {
			// Ignore files which don't have a valid Melbevo extension.
			return Task.CompletedTask;
		}

		return this.HandleProjectFile(file);
	}

	/// <summary>
	/// Shares a <see cref="SharedFile"/> outside of Melbevo.
	/// </summary>
	/// <param name="file">The file that is to  be shared.</param>
	/// <returns>Whether or not the share was successful or not.</returns>
	public Task ShareFile(FilePath file) {
		// Outbound sharing never shares anything; it only shows a warning toast and completes when
		// that toast task completes.
		return ToastNotification.ShowWarning(Resource.ShareService_ShareFile_Sharing_files_is_not_supported);
	}

	/// <summary>
	/// Determines whether or not the passed file path can be handled by Melbevo.
	/// </summary>
	/// <param name="file">The file path to determine handleability for.</param>
	/// <returns>A value indicating whether or not Melbevo can handle the passed file path.</returns>
	public ShareHandleability DetermineShareHandleability(FilePath file) {
		// If this is a Melbevo map project (and is thus shared with a ShareAction.Map action).
		if (MelbevoPaths.MapProjectFile.MatchesExtension(file)) {
			// And we're on either the start or maps screen.
			var isStartOrMapsScreen = this._viewNavigation.CurrentScreen switch {
				HomeScreenMessage or MapsMessage => true,
				_ => false
			};

			// Project files are accepted only while the home or maps screen is current, so the
			// same file can flip between possible and not possible as the user navigates.
			if (!isStartOrMapsScreen) {
				// Not possible to open if we're not on the right screen.
				return ShareHandleability.NotPossible;
			}

			return ShareHandleability.Possible;
		}

		// All other options currently aren't possible.
		return ShareHandleability.NotPossible;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Every failure, including one from the import service or the file copy, is logged and turned
	/// into an error toast, so callers never see an exception from this task.
	/// </summary>
	private async Task HandleProjectFile(SharedFile sharedFile) {
		try {
			MapProjectIdentifier? projectIdentifier;
			
			// Unfortunate - we need to extract the mapIdentifier from the file name for the message to be sent. It is possibly fragile code.
			if (sharedFile.MatchesExtension(MelbevoPaths.LegacyMapProjectFile)) {
				// Legacy project files are part of a project folder that's made at activation
				var mapName = Path.GetFileNameWithoutExtension(sharedFile.FileName);
				// The map name comes from the file name, so two legacy files with the same name
				// resolve to the same folder under Maps.
				var directory = this._melbevoPaths.GetSpecialPath(MelbevoPaths.SpecialPath.Maps)
					.Combine(mapName)
					.Touch();
				var filePath = directory.CombineWithFilePath(Path.GetFileName(sharedFile.FileName));

				// An existing file is never overwritten; the user gets an error and no
				// availability message is sent.
				if (filePath.Exists) {
					// File was already imported
					await ToastNotification.ShowError($"The map {mapName} already exists at {filePath}.");
					return;
				}

				// The stream is disposed before the identifier is built, so listeners of the
				// availability message see a fully written and closed file.
				await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
					await sharedFile.Stream.CopyToAsync(fileStream);
					await fileStream.FlushAsync().ConfigureAwait(false);
				}

				projectIdentifier = new MapProjectIdentifier(mapName, filePath);
			} else {
				// Attempt to import the project, and await the result.
				await using var progressMessage =
					await ProgressMessage.ShowAsync(Resource.Importing, isCancelable: true);

				// The import result may be null, for example when nothing was imported, and in
				// that case no availability message is sent.
				var result = await this._mapProjectImportService
					.ImportMapProjectFromStream(sharedFile.FileName, sharedFile.Stream, progressMessage)
					.ConfigureAwait(false);

				projectIdentifier = result;
			}

			// Listeners are told only once a project identifier exists, whether it came from a
			// copied legacy file or a finished import.
			if (projectIdentifier != null) {
				await WeakReferenceMessenger.Default.Send(
					new MapProjectAvailabilityChangedMessage(projectIdentifier));
			}
		}
		catch (Exception e) {
			this._logger.LogError(e, "Failed to import shared file {SharedFile}", sharedFile);
			await ToastNotification.ShowError(Resource.ShareException_GetFriendlyMessage_The_shared_item_could_not_be_processed, String.Empty);
		}
	}

	#endregion

	#region Private Fields

	private readonly ILogger<ShareService> _logger;
	private readonly IMapProjectImportService _mapProjectImportService;
	private readonly MelbevoPaths _melbevoPaths;
	private readonly IViewNavigation _viewNavigation;

	#endregion
}
