/*
 * Walks the user through importing one or more map files, one file at a time. Once the file list
 * is loaded from the message, each file goes to the enabled import plugin that claims it with the
 * lowest preference number. That plugin's ImportViewModel becomes the child that drives the
 * screens through the Next and Ok commands. When a file is finished, skipped or cannot be handled,
 * the next one is analysed, and the lightbox hides after the last file. The view model passes
 * itself to plugins as their IMapImportHost, giving them the locator, factories, storage and
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class ImportToolboxViewModel : LightboxViewModel<ImportMapMessage>, IMapImportHost
    {
        #region Fields

        private readonly IViewModelLocator _locator;
        private readonly ILogger _logger;
        private readonly IMapFactory _mapFactory;
        private readonly IPluginHost _pluginHost;
        private readonly ISystemStorage _systemStorage;
        private readonly IViewFactory _viewFactory;
        /// <summary>
        /// This starts as true and is exposed for binding. Nothing in this class changes it.
        /// </summary>
        private bool _isCancelable = true;
        private List<string> _filesToImport;
        private string _headerText;
        private ICommand _nextCommand;
        private ICommand _okCommand;
        /// <summary>
        /// This is the child ImportViewModel for the file currently being imported.
        /// </summary>
        private ImportViewModel _viewModel;

        #endregion Fields

        #region Constructors

        public ImportToolboxViewModel(IPluginHost pluginHost, ISystemStorage systemStorage, IMapFactory mapFactory, IViewModelLocator locator, IViewFactory factory,
            ILogger logger)
        {
            _systemStorage = systemStorage;
            _mapFactory = mapFactory;
            _locator = locator;
            _viewFactory = factory;
            _logger = logger;
            _pluginHost = pluginHost;
        }

        #endregion Constructors

        #region Properties

        public string HeaderText
        {
            get => _headerText;
            set => Set(ref _headerText, value);
        }

        /// <summary>
        /// The command is created lazily on first access. It is enabled only while a child exists
        /// and its configuration validates.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));

        public bool IsCancelable
        {
            get => _isCancelable;
            set => Set(ref _isCancelable, value);
        }

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(GoNext, CanGoNext));

        public IViewModelLocator Locator => _locator;

        public IViewFactory ViewFactory => _viewFactory;

        public IPluginHost PluginHost => _pluginHost;

        public ILogger Logger => _logger;

        public ISystemStorage SystemStorage => _systemStorage;

        public IMapFactory MapFactory => _mapFactory;

        public IReadOnlyList<string> FilesToImport => _filesToImport;

        public string CurrentImportFile { get; private set; }

        public ImportViewModel ViewModel
        {
            get => _viewModel;
            // The outgoing child is cleaned up only when the value really changes and the old
            // child is not null. Assigning null therefore disposes of the current child.
            set
            {
                var oldImportViewModel = _viewModel;
                if (Set(ref _viewModel, value)
                    && oldImportViewModel != null)
                {
                    oldImportViewModel.Cleanup();
                }
            }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// Hide the lightbox.
        /// </summary>
        protected override void CloseLightbox(ToolboxCancelledEventArgs obj)
        {
            // The child sees the close first and can set StopClose to keep the lightbox open.
            ViewModel?.OnClose(obj);

            if (!obj.StopClose)
            {
                base.CloseLightbox(obj);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Clearing the property runs the setter, which cleans up the current child.
            ViewModel = null;
        }

        /// <summary>
        /// Next is available when the child can go forward. Otherwise it is available only when
        /// there are more files to skip to. With three files and the current one at index 2, this
        /// gives 2 &lt; 2, so the result is false.
        /// </summary>
        private bool CanGoNext()
        {
            if (CurrentImportFile == null)
            {
                return false;
            }

            if (_filesToImport == null)
            {
                return false;
            }

            // Can we proceed with the current file?
            if (ViewModel != null && ViewModel.CanProceed())
            {
                return true;
            }

            // If we didn't successfully process this file, then we can still advance
            // if it's not the last one on our list.
            return _filesToImport.IndexOf(CurrentImportFile) < _filesToImport.Count - 1;
        }

        private void GoNext()
        {
            // If we've already picked a strategy, try going to the next screen
            if (ViewModel != null)
            {
                // If we're able to proceed, do that
                if (ViewModel.CanProceed())
                {
                    // A true result means the child moved to its next screen, so the same file
                    // stays current. A false result falls through to the next file.
                    if (ViewModel.Proceed())
                    {
                        return;
                    }
                }
                else
                {
                    // Otherwise if the current options group isn't valid, ask if the
                    // user wants to give up on that file.
                    UserNotification.SendWarning(
                        string.Format(Resource.SkipImportQuestionFormat, CurrentImportFile),
                        Resource.SkipImportCaption,
                        UserNotificationAction.ForAction(AdvanceToNextImportFile, Resource.Yes),
                        UserNotificationAction.NoOp(Resource.No));
                    // The file is left only when the user answers Yes. No leaves the current child
                    // as it is.
                    return;
                }
            }

            // No strategy, or proceeding failed: go to the next file
            AdvanceToNextImportFile();
        }

        public bool IsSmartImport
        {
            get; set;
        }

        protected override void OnLightboxLoad(ImportMapMessage msg)
        {

            // This is reset on every load. It becomes true only when the user accepts smart import
            // for a list of several files.
            IsSmartImport = false;

            if (msg.ImportFiles == null || !msg.ImportFiles.Any())
            {
                _logger.Error("No import files were sent to the import lightbox");
                // An empty or null file list is treated as a caller error and thrown, rather than
                // reported to the user.
                throw new InvalidOperationException();
            }

            if (_pluginHost.MapImportServices == null
                || _pluginHost.MapImportServices.EnabledServiceInterfaces == null
                || _pluginHost.MapImportServices.EnabledServiceInterfaces.Count == 0)
            {
                _logger.Error("No map import services are enabled");
                // The lightbox closes as canceled before the user is told that no import service
                // is available.
                HideLightbox(OverlayMessageResult.Canceled);
                UserNotification.SendError(Resource.Failed_to_find_any_Melbevo_map_import_services,
                Resource.ImportToolboxViewModel_OnCreateMapCompleted_Import_error);
                return;
            }

            // Copy the import files to our local collection
            _filesToImport = msg.ImportFiles.Select(f => f?.Trim()).ToList();

            // Start the import at the first file
            CurrentImportFile = _filesToImport.First().Trim();

            // With more than one file, the user is asked about smart import first. Both answers
            // start analysing the first file, and Yes also sets IsSmartImport.
            if (_filesToImport.Count > 1)
            {
                UserNotification.SendWarning(
                    Resource.EnableSmartImportMessage,
                    Resource.EnableSmartImportCaption,
                    UserNotificationAction.ForAction(() => { IsSmartImport = true; StartCurrentImportFileAnalysis(); }, Resource.Yes),
                    UserNotificationAction.ForAction(StartCurrentImportFileAnalysis, Resource.No));
            }
            else
            {
                StartCurrentImportFileAnalysis();
            }
        }

        /// <summary>
        /// Every enabled plugin is asked whether it can import the current file. The one reporting
        /// the lowest preference wins, and because the comparison is strict, a tie keeps the
        /// earlier plugin. For example, preferences 5, 2, 2 select the second plugin.
        /// </summary>
        private void StartCurrentImportFileAnalysis()
        {

            IMapImportServiceProvider bestImportPlugin = null;
            var lowestStrategy = int.MaxValue;

            foreach (var plugin in _pluginHost.MapImportServices.EnabledServiceInterfaces)
            {
                int preference;
                if (plugin.CanImportFileType(CurrentImportFile, out preference))
                {
                    if (bestImportPlugin == null ||
                        preference < lowestStrategy)
                    {
                        bestImportPlugin = plugin;
                        lowestStrategy = preference;
                    }
                }
            }

            if (bestImportPlugin == null)
            {
                _logger.ErrorFormatted("Failed to find an import service for {0}", CurrentImportFile);
                UserNotification.SendError(
                    string.Format(Resource.Could_not_find_an_import_service_for___0___, CurrentImportFile),
                    Resource.ImportToolboxViewModel_OnCreateMapCompleted_Import_error,
                    UserNotificationAction.ForAction(AdvanceToNextImportFile, Resource.Ok));
                // The error's Ok action moves on to the next file instead of stopping the whole
                // import.
                return;
            }

            // The plugin receives this object as its host. Assigning the result cleans up the
            // previous file's child.
            ViewModel = bestImportPlugin.Load(CurrentImportFile, this);

            // Fill in map name & description with reasonable defaults.
            ViewModel.MapName = Path.GetFileNameWithoutExtension(CurrentImportFile)?.Trim();
            ViewModel.Description = string.Format(CultureInfo.CurrentCulture, Resource.ImportToolboxViewModel_FillinMapInformation_Imported_from___0_, CurrentImportFile);

            // The header shows a 1-based position, so the second of three files is formatted with
            // 2 and 3.
            HeaderText = string.Format(Resource.ImportToolboxHeaderFormat, _filesToImport.IndexOf(CurrentImportFile) + 1, _filesToImport.Count);
        }

        public void AdvanceToNextImportFile()
        {
            // Have we run out of files?
            if (CurrentImportFile == null || _filesToImport.IndexOf(CurrentImportFile) == _filesToImport.Count - 1)
            {
                HideLightbox(OverlayMessageResult.OperationCompleted);
                return;
            }

            var newIndex = _filesToImport.IndexOf(CurrentImportFile);
            if (newIndex >= 0)
            {
                newIndex++;
            }

            if (newIndex <= _filesToImport.Count - 1)
            {
                // The next file is trimmed, made current and analysed, and that replaces the child
                // view model.
                CurrentImportFile = _filesToImport[newIndex].Trim();
                StartCurrentImportFileAnalysis();
            }
            else
            {
                HideLightbox(OverlayMessageResult.OperationCompleted);
            }
        }

        private bool CanSelectOk()
        {
            if (ViewModel == null) return false;

            return ViewModel.ValidateConfiguration();
        }

        private void SelectOk()
        {
            // The result of Proceed is not used here. The child decides what happens next.
            ViewModel.Proceed();
        }

        #endregion Methods
    }
}
