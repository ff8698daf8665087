/*
 * Serves as the application's main view model: it hosts lightboxes, picks the view on screen and
 * applies command-line options to the app settings at startup. Load must run first; it builds the
 * sample view and its SampleViewModel, which stays as the home view. LoadView swaps in a module
 * view and remembers the module, and CloseView returns to the sample view. NavigateBack either
 * asks the open module to go back or closes the view, and the back command is enabled whenever the
 * current view is not the sample view.
 */
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;
using ELBELIA.ServiceApp.Interfaces;
using ELBELIA.ServiceApp.Views;
using ELBELIA.ServiceApp.Views.Controls;
using Mvvm.Overlay.Lightboxes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.ServiceApp.ViewModel
{
    public class MainViewModel : LightboxHostViewModel, IViewHelper, IDisposable
    {
        /// <summary>
        /// Current application setting instance
        /// </summary>
        private readonly IAppSettings _settings;
        /// <summary>
        /// True if a device is connected
        /// </summary>
        private bool _isConnected;

        private RelayCommand _navigateBackCommand;

        /// <summary>
        /// The module whose view is currently displayed
        /// </summary>
        private ModuleViewModel _openModule;
        /// <summary>
        /// Holds the view instance  when the sample app is visible
        /// </summary>
        private IView _sampleView;

        /// <summary>
        /// The current view instance
        /// </summary>
        private IView _view;

        public MainViewModel(ILightboxFactory viewFactory, IViewModelLocator locator, IAppSettings settings) : base("__defaultHost", viewFactory, locator)
        {
            if (viewFactory == null)
            {
                throw new ArgumentNullException("viewFactory");
            }

            // The logger is created before LoadCommandLineArgs, which logs what it parses.
            Logger = new Log4NetDeviceLogger(GetType().Name);

            Logger.Info("Main viewmodel constructed");
            _settings = settings;

            LoadCommandLineArgs();

            // Runs after the arguments are applied, so a -u flag decides the display units.
            DevicePropertyFormatter.DisplayUnits = _settings.ImperialUnits ? Units.English : Units.Metric;
        }

        public IDeviceLogger Logger { get; }

        public ICommand NavigateBackCommand
        {
            // Created on first read; CanExecute re-reads CanNavigateBack whenever LoadView or
            // CloseView raises CanExecuteChanged.
            get { return _navigateBackCommand ?? (_navigateBackCommand = new RelayCommand(NavigateBack, () => CanNavigateBack)); }
        }

        #region IViewHelper

        public string DeviceName { get { return "Firmware Updater"; } }

        public string Image { get { return null; } }

        public string DeviceVersion { get { return "TODO"; } }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { Set(ref _isConnected, value); }
        }

        public IView View
        {
            get { return _view; }
            set { Set(ref _view, value); }
        }

        /// <summary>
        /// Gets the file version of the executing assembly.
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                var versionInfo = (AssemblyFileVersionAttribute[])Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                // First throws InvalidOperationException if the assembly carries no
                // AssemblyFileVersionAttribute.
                return versionInfo.First().Version;
            }
        }

        public bool CanNavigateBack
        {
            get { return View != _sampleView; }
        }

        #endregion

        public void Dispose()
        {
            // Needs Load to have run, since _sampleView is only assigned there.
            var sampleViewModel = (SampleViewModel)_sampleView.DataContext;
            sampleViewModel.Dispose();
        }

        /// <summary>
        /// Loads initial data prior to the view being activated.
        /// </summary>
        public void Load()
        {
            _sampleView = ViewFactory.GetView<SampleView>();
            // A data context already on the view is kept; only a view without one gets a
            // SampleViewModel from the locator.
            if (_sampleView.DataContext == null)
                _sampleView.DataContext = Locator.GetFromKernel<SampleViewModel>(ViewContext.Application);

            var viewModel = (SampleViewModel)_sampleView.DataContext;
            // The sample view model receives this instance as its IViewHelper before the view is
            // shown.
            viewModel.OnLoad(this);
            View = _sampleView;
        }

        public void LoadView(ModuleViewModel viewModel)
        {
            // The module is loaded before its view is put on screen.
            viewModel.OnLoad();
            View = ViewFactory.GetView<ModuleView>();
            // A reused module view that already has a data context is given the new view model,
            // matching _openModule.
            if (View.DataContext != viewModel)
                View.DataContext = viewModel;

            _openModule = viewModel;

            RaisePropertyChanged("CanNavigateBack");
            _navigateBackCommand.RaiseCanExecuteChanged();
        }

        public void CloseView()
        {
            // With no open module, NavigateBack falls through to CloseView.
            _openModule = null;

            View = _sampleView;

            RaisePropertyChanged("CanNavigateBack");
            _navigateBackCommand.RaiseCanExecuteChanged();
        }

        private void LoadCommandLineArgs()
        {
            var startupUri = new List<string>(Environment.GetCommandLineArgs());

            // The first item in the array path to the executable.
            startupUri.RemoveAt(0);

            if (startupUri.Count == 0)
            {
                return;
            }

            // Flags are matched case-insensitively; e.g. "-GG folder -u imperial" sets the grain
            // gage folder to "folder" and turns on imperial units.
            var args = new CommandLineArgs(startupUri);

            Logger.InfoFormatted("{0} command line arguments were passed. '{1}'", startupUri.Count, args);

            if (args.HasFlag("-gg"))
            {
                // With "-gg" and no following word this is null, and null is stored as the folder.
                var firstParam = args.GetParameters("-gg").FirstOrDefault();
                _settings.ActiveGrainGageFolder = firstParam;
            }

            // The skip flags win over the force flags through else-if, so "-nv -fv" still skips
            // validation; with neither, the setting keeps its value.
            if (args.HasFlag("-novalid") || args.HasFlag("-nv") || args.HasFlag("-sv") || args.HasFlag("-skipvalid"))
            {
                _settings.SkipModuleValidation = true;
            }
            else if (args.HasFlag("-forcevalid") || args.HasFlag("-fv"))
            {
                _settings.SkipModuleValidation = false;
            }

            // No flag here turns initialization back on; without these, the setting keeps its
            // value.
            if (args.HasFlag("-noinit") || args.HasFlag("-ni") || args.HasFlag("-si") || args.HasFlag("-skipinit"))
            {
                _settings.SkipInitialization = true;
            }

            if (args.HasFlag("-skipsettingsrefresh") || args.HasFlag("-skipsettings") || args.HasFlag("-ns") || args.HasFlag("-ss"))
            {
                _settings.SkipSettingsRefresh = true;
            }
            else if (args.HasFlag("-forcerefresh") || args.HasFlag("-fs") || args.HasFlag("-pullsettings"))
            {
                _settings.SkipSettingsRefresh = false;
            }

            if (args.HasFlag("-u"))
            {
                var firstParam = args.GetParameters("-u").FirstOrDefault();

                if (firstParam != null)
                {
                    // Matching ignores case: the name of Units.English, "imperial", "i", "1" and
                    // "2" select imperial, and any other word, such as "metric" or "0", selects
                    // metric.
                    if (string.Equals(firstParam, Units.English.ToString(), StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(firstParam, "imperial", StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(firstParam, "i", StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(firstParam, "1", StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(firstParam, "2", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _settings.ImperialUnits = true;
                    }
                    else
                    {
                        _settings.ImperialUnits = false;
                    }
                }
                else
                {
                    Logger.WarnFormatted("Unit flag was set but no parameter was included.  Default {0} will be used.", _settings.ImperialUnits);
                }
            }
        }

        private void NavigateBack()
        {
            if (_openModule != null)
            {
                // The open module decides through PromptGoBack; nothing here changes the view.
                _openModule.PromptGoBack();
            }
            else
            {
                CloseView();
            }
        }
    }
}
