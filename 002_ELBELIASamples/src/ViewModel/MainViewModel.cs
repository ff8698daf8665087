/*
 * Hosts the application's single active view. When it is constructed, it copies command-line flags
 * into the app settings and sets the global display units from them. Load shows the sample view
 * and gives its view model this host. LoadView swaps in a module view, and CloseView returns to
 * the sample view. The back command lets an open module confirm unsaved changes before it closes.
 * Load must run first, because back navigation compares against the sample view and Dispose reads
 * its DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Samples.Interfaces;
using ELBELIA.Samples.MessageEventArgs;
using ELBELIA.Samples.Views;
using DevicesCommand = ELBELIA.Devices.HM800.Commands;
using System.Windows;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Samples.ViewModel
{
    public class MainViewModel : LightboxHostViewModel, IViewHelper, IDisposable
    {
        private readonly IDeviceLogger _logger;
        private readonly IAppSettings _settings;
        private RelayCommand _navigateBackCommand;
        private IView _view;
        private IView _sampleView;
        private bool _isConnected;
        private ModuleViewModel _openModule;

        public MainViewModel( ILightboxFactory viewFactory, IViewModelLocator locator, IAppSettings settings ) : base( "__defaultHost", viewFactory, locator )
        {
            if( viewFactory == null )
                throw new ArgumentNullException( nameof( viewFactory ) );

            // The logger is named after the runtime type, so a subclass logs under its own name.
            _logger = new Log4NetDeviceLogger( GetType().Name );
            _logger.Info( "Main viewmodel constructed" );

            _settings = settings;

            // Runs before the DisplayUnits assignment below, so a -u flag already affects
            // ImperialUnits when the units are chosen.
            LoadCommandLineArgs();

             //I guess the model locator can't deal with static settings...
            DevicePropertyFormatter.DisplayUnits = _settings.ImperialUnits ? Units.English : Units.Metric;
        }

        public IDeviceLogger Logger => _logger;

        private void LoadCommandLineArgs()
        {
            var argList = new List<string>( Environment.GetCommandLineArgs() );
            // Element 0 of GetCommandLineArgs is the program itself, so only the real arguments
            // are left.
            argList.RemoveAt( 0 );
            if( argList.Count == 0 )
                return; //Good to go

            var args = new CommandLineArgs( argList );
            _logger.InfoFormatted( "{0} command line arguments were passed. '{1}'", argList.Count, args );

            //Flags
            if( args.HasFlag( "-gg" ) )
            {
                // Uses only the first value after -gg. If no value follows, null is stored.
                var path = args.GetParameters( "-gg" ).FirstOrDefault();
                _settings.ActiveGrainGageFolder = path;
            }

            // The skip flags are tested first, so they win when a force flag is also given. If
            // neither is given, the setting stays as it was.
            if( args.HasFlag( "-novalid" ) || args.HasFlag( "-nv" ) || args.HasFlag( "-sv" ) || args.HasFlag( "-skipvalid" ) )
                _settings.SkipModuleValidation = true;
            else if( args.HasFlag( "-forcevalid" ) || args.HasFlag( "-fv" ) )
                _settings.SkipModuleValidation = false;

            // There is no opposite flag here, so this setting can only be turned on.
            if( args.HasFlag( "-noinit" ) || args.HasFlag( "-ni" ) || args.HasFlag( "-si" ) || args.HasFlag( "-skipinit" ) )
                _settings.SkipInitialization = true;

            if( args.HasFlag( "-skipsettingsrefresh" ) || args.HasFlag( "-skipsettings" ) || args.HasFlag( "-ns" ) || args.HasFlag( "-ss" ) )
                _settings.SkipSettingsRefresh = true;
            else if( args.HasFlag( "-forcerefresh" ) || args.HasFlag( "-fs" ) || args.HasFlag( "-pullsettings" ) )
                _settings.SkipSettingsRefresh = false;

            if( args.HasFlag( "-u" ) )
            {
                var arg = args.GetParameters( "-u" ).FirstOrDefault();
                if( arg != null )
                {
                    // Any of these values, compared case-insensitively, selects imperial units.
                    // Any other value, such as "metric" or "0", selects metric.
                    if( string.Equals( arg, Units.English.ToString(), StringComparison.CurrentCultureIgnoreCase) 
                        || string.Equals( arg, "imperial", StringComparison.CurrentCultureIgnoreCase ) 
                        || string.Equals( arg, "i", StringComparison.CurrentCultureIgnoreCase ) 
                        || string.Equals( arg, "1", StringComparison.CurrentCultureIgnoreCase ) 
                        || string.Equals( arg, "2", StringComparison.CurrentCultureIgnoreCase ) )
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
                    // A bare -u leaves the existing setting unchanged.
                    _logger.WarnFormatted( "Unit flag was set but no parameter was included.  Default {0} will be used.", _settings.ImperialUnits );
                }

            }
        }

        /// <summary>
        /// Created lazily on first access and reused after that.
        /// </summary>
        public ICommand NavigateBackCommand => _navigateBackCommand ?? (_navigateBackCommand = new RelayCommand( NavigateBack, CanNavigateBack ));

        public string DeviceName => "Firmware Updater";
        public string Image => null;
        public string DeviceVersion => "TODO";

        public bool IsConnected
        {
            get => _isConnected;
            set => Set( ref _isConnected, value );
        }

        private bool CanNavigateBack()
        {
            // Back is enabled only while a view other than the sample view is shown.
            return View != _sampleView;
        }

        private void NavigateBack()
        {
            // An open module handles back itself, so it can ask before discarding edits and then
            // call CloseView.
            if( _openModule != null )
            {
                _openModule.PromptGoBack();
                return;
            }

            CloseView();
        }

        public void Load()
        {
            _sampleView = ViewFactory.GetView<SampleView>();
            // A DataContext that is already set is reused, so a view the factory hands back again
            // keeps its view model.
            if( _sampleView.DataContext == null )
                _sampleView.DataContext = Locator.GetFromKernel<SampleViewModel>( ViewContext.Application );

            ((SampleViewModel)_sampleView.DataContext).OnLoad( this );
            View = _sampleView;
        }

        public void LoadView( ModuleViewModel viewModel )
        {
            viewModel.OnLoad();
            View = ViewFactory.GetView<Views.Controls.ModuleView>();
            if( View.DataContext != viewModel )
                View.DataContext = viewModel;

            _openModule = viewModel;
            // The open module changed, so the back command re-evaluates CanNavigateBack.
            _navigateBackCommand.RaiseCanExecuteChanged();
        }

        public void CloseView()
        {
            _openModule = null;
            View = _sampleView;
            _navigateBackCommand.RaiseCanExecuteChanged();
        }

        public IView View
        {
            get => _view;
            set => Set( ref _view, value );
        }

        /// <summary>
        /// Reads the first AssemblyFileVersionAttribute on the executing assembly.
        /// </summary>
        public string ApplicationVersion => ((AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyFileVersionAttribute ), false )[0]).Version;

        /// <summary>
        /// Disposes only the sample view's view model, which Load must have set.
        /// </summary>
        public void Dispose()
        {
            ((SampleViewModel)_sampleView.DataContext).Dispose();
        }
    }
}
