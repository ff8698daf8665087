using InstallerUI.ViewModels;
using InstallerUI.Views;
using JS.Common.Logging;
using SELVEREN.Installation;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Ninject;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Xml;

namespace InstallerUI
{
	/// <summary>
	/// Bootstrapper entry point: owns the Ninject kernel, logger and per-action log folder.
	/// </summary>
	public class MelbevoInstaller : InstallationBootstrapper
	{
		#region constants

		private const string InstallFolderVariableName = "InstallFolder";

		private const string InstallationLogFolder = @"AllaLix\Melbevo\Install";
		private const string RepairLogFolder = @"AllaLix\Melbevo\Repair";
		private const string UninstallationLogFolder = @"AllaLix\Melbevo\Uninstall";

		#endregion Constants


		#region Private Variables

		private static IKernel _ninjectKernel;
		private static string _timeStamp;

		#endregion


		#region Properties

		/// <summary>
		/// The singleton instance of this class
		/// </summary>
		public static MelbevoInstaller Installer { get; private set; }

		/// <summary>
		/// Gets the path to the log folder for the current launch action
		/// </summary>
		public static string LogDirectory
		{
			get
			{
				// The timestamp is fixed on first access, so all later reads in the same process
				// return the same folder.
				if (string.IsNullOrEmpty(_timeStamp))
				{
					_timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
				}

				// Requires Installer to be set; reading this before Initialize throws.
				switch (Installer.Bootstrapper.Command.Action)
				{
					case LaunchAction.Uninstall:
						// Example: an uninstall started at 14:30:05 on 2 March 2024 logs to
						// LocalApplicationData\AllaLix\Melbevo\Uninstall\20240302143005.
						return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), UninstallationLogFolder, _timeStamp);
					case LaunchAction.Repair:
						return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RepairLogFolder, _timeStamp);
					default:
						return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), InstallationLogFolder, _timeStamp);
				}
			}
		}

		/// <summary>
		/// Expose the singleton instance of the Logger
		/// </summary>
		public static ILogger Logger { get; private set; }

		/// <summary>
		/// Gets or sets the action to execute.
		/// </summary>
		public LaunchAction Action { get; set; }

		/// <summary>
		/// The location to install the product to.
		/// </summary>
		public string InstallFolder
		{
			get
			{
				string installFolder;
				// An undefined engine variable yields an empty string rather than null.
				if (!Engine.TryGetStringVariable(InstallFolderVariableName, out installFolder))
				{
					return string.Empty;
				}

				// Built-in Burn variables in the stored value are expanded before returning.
				return BurnHelper.InflateBuiltInVariables(installFolder);
			}
			set
			{
				Engine.StringVariables[InstallFolderVariableName] = value;
			}
		}

		protected override string LogFolder
		{
			get
			{
				return LogDirectory;
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Gets the object from the Ninject kernel of the given type.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>The resolved instance.</returns>
		public static object Get(Type type)
		{
			try
			{
				// Throws if called before Initialize creates the kernel; resolution errors are
				// logged and rethrown.
				return _ninjectKernel.Get(type);
			}
			catch (Exception e)
			{
				if (Logger != null)
				{
					Logger.Error(e.Message, e);
				}

				throw;
			}
		}

		/// <summary>
		/// Gets an object of the type specified by the generic parameter from the kernel.
		/// </summary>
		/// <typeparam name="T">The type.</typeparam>
		/// <returns>The instance of the type resolved from the kernel.</returns>
		public static T Get<T>()
		{
			try
			{
				return _ninjectKernel.Get<T>();
			}
			catch (Exception exception)
			{
				if (Logger != null)
				{
					Logger.Error(exception.Message, exception);
				}

				throw;
			}
		}

		/// <summary>
		/// Must return a valid <see cref="Application"/> object.
		/// </summary>
		/// <returns></returns>
		protected override Application GetApplication()
		{
			// WPF resources load from this assembly.
			Application.ResourceAssembly = Assembly.GetExecutingAssembly();
			var application = new App();
			application.InitializeComponent();
			return application;
		}

		/// <summary>
		/// Must return a valid <see cref="Detector"/> object.
		/// </summary>
		/// <returns></returns>
		protected override Detector GetDetector()
		{
			return new MelbevoInstallDetector(Bootstrapper, Bundle, Logger);
		}

		/// <summary>
		/// Must return a vald <see cref="UnattendedInstaller"/> object.
		/// </summary>
		/// <returns></returns>
		protected override UnattendedInstaller GetUnattendedInstaller()
		{
			return new UnattendedInstaller(Bootstrapper, new MelbevoPlanner(Bootstrapper, Bundle, Logger), Logger);
		}

		protected override void Initialize()
		{
			// Must be set first, because LogDirectory reads Installer.Bootstrapper.
			Installer = this;

			//remove previous install's log folder
			try
			{
				// Only an IOException is caught and written to the engine log; other exceptions
				// propagate out of Initialize.
				if (Directory.Exists(LogDirectory))
				{
					Directory.Delete(LogDirectory, true);
				}
			}
			catch (IOException exception)
			{
				Engine.Log(LogLevel.Error, exception.Message);
			}

			// The folder must exist before log4net is configured, since its file path comes from
			// LogDirectory.
			Directory.CreateDirectory(LogDirectory);

			// The logger does not exist yet, so failures inside the module load cannot reach the
			// log file.
			_ninjectKernel = new StandardKernel(new InstallerNinjectModule());

			//preload the appropriate log configuration
			ConfigureLogging();
			// Created after configuration so it picks up the appenders from the embedded config.
			Logger = new Log4NetLogger("MelbevoInstaller");

			Action = Bootstrapper.Command.Action;
			Logger.Info("Installer initialized.");
			Logger.InfoFormatted("Launch action is {0}.", Bootstrapper.Command.Action);
			Logger.InfoFormatted("Display type is {0}.", Bootstrapper.Command.Display);
			Logger.InfoFormatted("Restart action is {0}.", Bootstrapper.Command.Restart);
			Logger.InfoFormatted("Resume type is {0}.", Bootstrapper.Command.Resume);
		}

		/// <summary>
		/// Called to handle any otherwise unhandled exception that occurs in the WPF user interface.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void WhenDispatcherUnhandledExceptionOccurs(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Logger is assumed set; an exception raised before Initialize assigns it would throw
			// here.
			Logger.Error(e.Exception.Message, e.Exception);
			base.WhenDispatcherUnhandledExceptionOccurs(sender, e);
		}

		/// <summary>
		/// Handle any otherwise unhandled exception that occurs.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void WhenUnhandledExceptionOccurs(object sender, UnhandledExceptionEventArgs e)
		{
			var exception = e.ExceptionObject as Exception;
			if (exception != null)
			{
				Logger.Error(exception.Message, exception);
			}

			base.WhenUnhandledExceptionOccurs(sender, e);
		}

		private void ConfigureLogging()
		{
			XmlDocument logFileConfiguration = new XmlDocument();
			// Configuration comes from an embedded resource, not an external file.
			logFileConfiguration.LoadXml(Properties.Resources.LogConfig);
			log4net.Config.XmlConfigurator.Configure(logFileConfiguration.DocumentElement);

			if (!Directory.Exists(LogDirectory))
			{
				Directory.CreateDirectory(LogDirectory);
			}
		}

		#endregion Methods
	}
}
