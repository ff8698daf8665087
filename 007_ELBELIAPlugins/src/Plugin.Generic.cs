/*
 * Wraps a plugin of interface type T with loading, error reporting and repair. Load finds a
 * display image and asks the IPluginCreator for an instance. It maps each kind of creation failure
 * to a LoadState, a localized message and a toast. Corrupt or unlicensed plugins also get a
 * RepairFunction. Repair and activation run an external PluginManager.exe against the plugin's
 * manifest file and then call Load again. State changes raise LoadStateChanged, and Dispose
 * destroys the created plugin through the creator and raises Disposed once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Plugins.Services;
using JS.Common;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using Resource = ELBELIA.Plugins.Properties.Resources;

namespace ELBELIA.Plugins
{
    public class Plugin<T> : IPlugin<T> where T : class, IEnableable
    {
        public event EventHandler Disposed;
        public event EventHandler LoadStateChanged;

        public Plugin(PluginConfiguration configuration, IPluginCreator creator, ILogger logger)
        {
            _configuration = configuration;
            Creator = creator;
            _logger = logger;
            _loadState = PluginLoadState.NotLoaded;

            // The flag is set only when the interface type is exactly IPlotCollectorAttachment;
            // derived interface types do not set it.
            if (typeof(T) == typeof(IPlotCollectorAttachment))
            {
                RequiresGrainGage = true;
            }

            // The manifest is required because DisplayName, Name, the image search and the
            // manifest path all read it.
            if (configuration.PluginManifest == null)
            {
                throw new ArgumentException(Alta.Properties.Resource.Plugin_Plugin_The_plugin_manifest_can_t_be_null_);
            }

            // Without a plugin version, _jsVersion stays null and Version reports an empty string.
            if (configuration.PluginManifest.PluginVersion != null)
            {
                _jsVersion = JsVersion.FromAssemblyVersion(configuration.PluginManifest.PluginVersion);
            }

            Configuration = configuration;
        }

        /// <summary>
        /// The program's form: the creator is given the application's services, and the plugin
        /// logs to a Microsoft.Extensions.Logging logger.
        /// </summary>
        public Plugin(PluginConfiguration configuration, IServiceProvider serviceProvider, IPluginCreator creator, Microsoft.Extensions.Logging.ILogger logger)
            : this(configuration, creator, new ELBELIA.Alta.Logging.MicrosoftLoggerAdapter(logger))
        {
            // Only this constructor sets the service provider. With the other constructors, Load
            // passes null to CreatePlugin.
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Wraps an interface that already exists. The anonymous creator returns it for any
        /// configuration, and its destroy action does nothing, so Dispose leaves that instance
        /// untouched.
        /// </summary>
        public Plugin(
            PluginConfiguration pluginConfiguration,
            T pluginInterface,
            Action<IPluginServiceRegistrar> registerAction,
            ILogger logger)
            : this(
                pluginConfiguration,
                new AnonymousPluginCreator(config => pluginInterface, () => { }, registerAction),
                logger)
        {
        }

        /// <summary>
        /// Installer command lines for activation and repair. The manifest path is quoted so that a
        /// path containing spaces stays a single argument.
        /// </summary>
        private const string ActivateFormat = "-a \"{0}\"";
        /// <summary>
        /// Installer exit codes 1 to 3 map to specific messages in GetExitCodeErrorMessage; any
        /// other non-zero code gets a generic message.
        /// </summary>
        private const int FailedToLoadMpb = 3;
        private const string FileSearchFormat = "{0}.{1}";
        private const int InvalidManifest = 1;
        private const int ManifestFileDoesNotExist = 2;
        /// <summary>
        /// Joins the token and the extension directly: token "ABC" with ".json" gives "ABC.json".
        /// </summary>
        private const string ManifestFileFormat = "{0}{1}";
        private const string RepairFormat = "-s -r \"{0}\"";
        private readonly PluginConfiguration _configuration;

        [Localizable(false)]
        private readonly List<string> _imageExtensions = new List<string> { "jpg", "jpeg", "png", "bmp", "gif" };

        private readonly JsVersion _jsVersion;
        private readonly ILogger _logger;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Defaults to PluginManager.exe beside the running assembly. Activate may replace it with
        /// the Program Files location, and that replacement is kept for later calls, including
        /// Repair.
        /// </summary>
        private string _pluginInstallerExePath =
            Path.Combine(Assembly.GetExecutingAssembly().RunningDirectory(), "PluginManager.exe");

        private bool _disposed;
        private string _image;
        private T _interface;
        private PluginLoadState _loadState;

        public PluginConfiguration Configuration { get; private set; }
        public IPluginCreator Creator { get; private set; }

        public string DisplayName
        {
            // Falls back to the manifest's plugin name when the display name is null or empty.
            get { return string.IsNullOrEmpty(Manifest.DisplayName) ? Manifest.PluginName : Manifest.DisplayName; }
        }

        public string Image
        {
            // _image is set only by Load, so until an image has been found this returns
            // Plugin.GetDefaultImage(true).
            get { return _image ?? Plugin.GetDefaultImage(true); }
        }

        public Exception LoadError { get; private set; }
        public string LoadErrorMessage { get; private set; }

        public PluginLoadState LoadState
        {
            // After disposal this always reports Disposed, while the stored state is left as it
            // was.
            get { return _disposed ? PluginLoadState.Disposed : _loadState; }

            private set
            {
                // Assigning the current state again raises no LoadStateChanged event.
                if (_loadState == value)
                {
                    return; // Nothing to do.
                }

                _loadState = value;
                RaiseLoadStateChanged();
            }
        }

        public PluginManifest Manifest
        {
            get { return _configuration.PluginManifest; }
        }

        public string Name
        {
            get { return Manifest.PluginName; }
        }

        public T PluginInterface
        {
            get
            {
                // Reading the interface after disposal throws ObjectDisposedException.
                ThrowIfDisposed();
                return _interface;
            }

            private set { _interface = value; }
        }

        public Type PluginInterfaceType
        {
            get { return typeof(T); }
        }

        public Func<Task<string>> RepairFunction { get; private set; }
        public string RepairMessage { get; private set; }
        public bool RequiresGrainGage { get; private set; }

        public string Version
        {
            get { return _jsVersion == null ? string.Empty : _jsVersion.SemanticVersion; }
        }

        /// <summary>
        /// Non-generic view of the same interface, going through the same disposal check.
        /// </summary>
        IEnableable IPlugin.PluginInterface
        {
            get { return PluginInterface; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Two plugins are equal when both configuration and creator are equal. The loaded
        /// interface, load state and disposal are not compared.
        /// </summary>
        protected bool Equals(Plugin<T> other)
        {
            return Equals(Configuration, other.Configuration) && Equals(Creator, other.Creator);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Runtime types must match exactly, so an instance of a subclass never equals a plain
            // Plugin<T>.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Plugin<T>)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two fields that Equals uses, with 0 for a null field. The
                // unchecked block lets the multiplication wrap instead of throwing in a checked
                // build.
                return ((Configuration != null ? Configuration.GetHashCode() : 0) * 397)
                       ^ (Creator != null ? Creator.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Returns early once loaded. A failed load leaves PluginInterface null, so a later call,
        /// such as the one made by Repair or Activate, tries the creator again.
        /// </summary>
        public async Task Load()
        {
            ThrowIfDisposed();

            if (LoadState == PluginLoadState.Loaded)
            {
                return; // Nothing to do.
            }

            // FindImage can return null, and in that case the search repeats on the next Load.
            if (_image == null)
            {
                _image = FindImage();
            }

            // If an interface is already set, the state is marked Loaded without calling the
            // creator again.
            if (PluginInterface != null)
            {
                LoadState = PluginLoadState.Loaded;
                return;
            }

            try
            {
                // The result is cast with 'as', so an object that does not implement T becomes
                // null and takes the failure branch below rather than throwing
                // InvalidCastException.
                PluginInterface = await Creator.CreatePlugin(_configuration, _serviceProvider) as T;

                if (PluginInterface == null)
                {
                    // LoadState is assigned before the message fields, so LoadStateChanged
                    // handlers run while LoadErrorMessage still holds its previous value.
                    LoadState = PluginLoadState.Failure;
                    LoadErrorMessage = Resource.NullInterfaceErrorMessage;
                }
                else
                {
                    // Success clears the error fields but keeps any RepairFunction and
                    // RepairMessage left by an earlier failure.
                    LoadState = PluginLoadState.Loaded;
                    LoadErrorMessage = string.Empty;
                    LoadError = null;
                }
            }
            catch (InvalidCastException ex)
            {
                // Each catch follows the same pattern: log, set the state, record the exception
                // and a message, then send a toast. The catches differ only in message, severity
                // and whether a repair is offered.
                _logger.Error(ex.Message, ex);

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                LoadErrorMessage = Resource.InvalidPluginInterfaceErrorMessage;

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Error);
            }
            catch (PluginCorruptException ex)
            {
                _logger.Error(ex.Message, ex);

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                LoadErrorMessage = Resource.CorruptPluginErrorMessage;
                RepairMessage = Resource.CorruptPluginRepairMessage;
                // Repair runs on a thread-pool thread. The task yields Repair's error message, or
                // null when the reload leaves no message.
                RepairFunction = () => Task.Run(Repair);

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Warning);
            }
            catch (InvalidPluginManifestException ex)
            {
                _logger.Error(ex.Message, ex);

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                LoadErrorMessage = Resource.InvalidPluginManifestErrorMessage;

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Error);
            }
            catch (PluginMelbevoVersionException ex)
            {
                _logger.Error(ex.Message, ex);

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                LoadErrorMessage = Resource.PluginIncompatibleVersionErrorMessage;

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Error);
            }
            catch (PluginLoadException ex)
            {
                _logger.Error(ex.Message, ex);

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                // The exception's own message is shown as is, not a resource string.
                LoadErrorMessage = ex.Message;

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Error);
            }
            catch (PluginNotLicensedException ex)
            {
                _logger.Warn(ex.Message, ex);

                // An unlicensed plugin is not marked as a failure. It gets NeedsToActivate, a
                // warning-level log entry and an activation RepairFunction.
                LoadState = PluginLoadState.NeedsToActivate;
                LoadError = ex;
                RepairMessage = Resource.PluginActivationRepairMessage;
                RepairFunction = () => Task.Run(Activate);
                LoadErrorMessage = Resource.PluginNotActivatedErrorMessage;

                // The toast is skipped only when the manifest token equals "MPNT" exactly. A
                // missing manifest or a missing token still sends it.
                if (_configuration.PluginManifest == null ||
                    _configuration.PluginManifest.PluginToken == null ||
                    _configuration.PluginManifest.PluginToken.Equals("MPNT") == false)
                {
                    ToastNotification.Send(
                        string.Format(
                            CultureInfo.CurrentUICulture,
                            Resource.PluginLoadFailureMessageFormat,
                            DisplayName,
                            LoadErrorMessage),
                        Resource.PluginLoadFailureCaption,
                        NotificationSeverity.Warning);
                }
            }
            catch (PluginMissingDependencyException ex)
            {
                _logger.Error(ex.Message, ex);

                _logger.Error("The following manifests were not found:");

                // Each missing dependency is logged on its own line under its component name.
                foreach (var manifest in ex.MissingManifests)
                {
                    _logger.Error(manifest.ComponentName);
                }

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                LoadErrorMessage = Resource.PluginMissingDependenciesErrorMessage;

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Error);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);

                LoadState = PluginLoadState.Failure;
                LoadError = ex;
                // The generic failure text and the exception message are joined with a single
                // space.
                LoadErrorMessage = Resource.PluginLoadFailureErrorMessage + " " + ex.Message;

                ToastNotification.Send(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        Resource.PluginLoadFailureMessageFormat,
                        DisplayName,
                        LoadErrorMessage),
                    Resource.PluginLoadFailureCaption,
                    NotificationSeverity.Error);
            }
        }

        /// <summary>
        /// DestroyPlugin runs on every Dispose(true), including repeated calls. Only the first call
        /// sets _disposed and raises Disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Creator.DestroyPlugin();

                if (!_disposed)
                {
                    _disposed = true;
                    RaiseDisposed();
                }
            }
        }

        protected virtual void RaiseLoadStateChanged()
        {
            if (LoadStateChanged != null)
            {
                LoadStateChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Returns null on success or a message describing the failure. The installer is looked for
        /// beside the running assembly first, then under Program Files.
        /// </summary>
        private string Activate()
        {
            // Unlike Repair, these existence checks use System.IO.File directly rather than the
            // configuration's file-system abstraction.
            if (File.Exists(_pluginInstallerExePath) == false)
            {
                var defaultRootPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "AllaLix",
                    "Melbevo",
                    "PluginManager.exe");

                if (File.Exists(defaultRootPath))
                {
                    _pluginInstallerExePath = defaultRootPath;
                }
                else
                {
                    return Resource.PluginInstallerNotFoundErrorMessage;
                }
            }

            var process = Process.Start(new ProcessStartInfo(_pluginInstallerExePath, string.Format(ActivateFormat, GetManifestPath())));

            // Blocks until the installer exits. Through RepairFunction this runs inside Task.Run,
            // so the wait stays off the caller's thread.
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return GetExitCodeErrorMessage(process.ExitCode);
            }

            // Load is called without awaiting its task, so the message read next is whatever
            // LoadErrorMessage holds once Load first yields or finishes.
            Load();

            // An empty or null message is returned as null.
            return string.IsNullOrEmpty(LoadErrorMessage) == false ? LoadErrorMessage : null;
        }

        /// <summary>
        /// Checks three places in order and returns the first hit: the manifest's own image path
        /// under HostPluginRoot, then each resource root, then PluginRoot.
        /// </summary>
        private string FindImage()
        {
            if (string.IsNullOrEmpty(_configuration.PluginManifest.PluginImageRelativePath) == false)
            {
                // GetFullPath resolves segments such as ".." in the relative path before the
                // existence check.
                var imagePath = Path.GetFullPath(Path.Combine(_configuration.HostPluginRoot, _configuration.PluginManifest.PluginImageRelativePath));

                if (string.IsNullOrEmpty(imagePath) == false &&
                    _configuration.FileSystem.File.Exists(imagePath))
                {
                    return imagePath;
                }
            }

            if (_configuration.ResourceRoots != null)
            {
                foreach (var resourceRoot in _configuration.ResourceRoots)
                {
                    var image = FindImage(resourceRoot);

                    if (string.IsNullOrEmpty(image) == false)
                    {
                        return image;
                    }
                }
            }

            return string.IsNullOrEmpty(_configuration.PluginRoot) == false ? FindImage(_configuration.PluginRoot) : null;
        }

        /// <summary>
        /// Searches one directory for the plugin's name with each image extension. A plugin named
        /// Foo tries Foo.jpg, Foo.jpeg, Foo.png, Foo.bmp and then Foo.gif, and the first match is
        /// returned.
        /// </summary>
        private string FindImage(string dir)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return null;
            }

            var dirSystem = Configuration.FileSystem.Directory;

            if (dirSystem.Exists(dir))
            {
                foreach (var ext in _imageExtensions)
                {
                    var pattern = string.Format(
                        FileSearchFormat,
                        _configuration.PluginManifest.PluginName,
                        ext);

                    var files = dirSystem.GetFiles(dir, pattern);
                    if (files.Length > 0)
                    {
                        // When several files match one pattern, the first entry GetFiles returns
                        // is used.
                        return files[0];
                    }
                }
            }

            return null;
        }

        private string GetExitCodeErrorMessage(int exitCode)
        {
            switch (exitCode)
            {
                case InvalidManifest:
                    return Resource.InvalidPluginManifestErrorMessage;
                case ManifestFileDoesNotExist:
                    return Resource.PluginManfiestFileMissingErrorMessage;
                case FailedToLoadMpb:
                    return Resource.PluginManifestLoadFailureErrorMessage;
                default:
                    return Resource.PluginInstallerFailedRequestErrorMessage;
            }
        }

        private string GetManifestPath()
        {
            // Produces HostManifestRoot combined with "<PluginToken>.json", the file the installer
            // is pointed at.
            return Configuration.FileSystem.Path.Combine(
                 Configuration.HostManifestRoot,
                string.Format(ManifestFileFormat, _configuration.PluginManifest.PluginToken, ".json"));
        }

        private void RaiseDisposed()
        {
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works like Activate with the repair arguments, but it only checks the installer path
        /// already chosen, with no Program Files fallback, and it uses the configuration's file
        /// system for that check.
        /// </summary>
        [Localizable(false)]
        private string Repair()
        {
            if (Configuration.FileSystem.File.Exists(_pluginInstallerExePath) == false)
            {
                return Resource.PluginInstallerNotFoundErrorMessage;
            }

            var process = Process.Start(new ProcessStartInfo(_pluginInstallerExePath, string.Format(RepairFormat, GetManifestPath())));

            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                return GetExitCodeErrorMessage(process.ExitCode);
            }

            // As in Activate, Load is not awaited before its message is read.
            Load();

            return string.IsNullOrEmpty(LoadErrorMessage) == false ? LoadErrorMessage : null;
        }
    }
}
