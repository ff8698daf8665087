/*
 * Configures logging and registers the application's core services (logging, licensing, view
 * factories, settings, file-system wrappers) with the Ninject kernel. Serilog is set up first,
 * then log4net is loaded from an XML file kept under the error-logs root. Load runs this setup
 * before any binding, then subscribes to NotificationHub's user and toast events and to the
 * messenger's NotificationMessage. The handlers log each notification by severity, and user
 * notifications also play a system sound. The subscriptions are removed on a "ConfirmShutdown"
 * message, on Unload and on Dispose; Dispose also disposes the settings manager and flushes
 * Serilog.
 */
using Serilog.Debugging;
using Serilog.Exceptions;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Setup.Settings;
using ELBELIA.Alta.Storage.SqlCE;
using ELBELIA.Device.Services.Web;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using JS.Common.Licensing;
using log4net.Config;
using Mvvm.Overlay.Notification;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;
using NotificationMessage = GalaSoft.MvvmLight.Messaging.NotificationMessage;
using Mvvm.Overlay.Lightboxes;
using JS.Common.Web;
using JS.Common.Licensing.Services;
using JS.Common.Web.Services;
using ELBELIA.Alta.Watchers.Strategies;
using ELBELIA.Alta.IO.FileSystem;
using JS.Common.IO;
using Serilog.Core;
using Serilog.Events;
using System.ComponentModel;
using Serilog;

namespace ELBELIA.Alta.Ninject
{
	public class MainModule : NinjectModule
	{
		/// <summary>
		/// Created in Load and disposed in Dispose(true), so it is null before Load and after
		/// disposal.
		/// </summary>
		private SettingsManager _settingsManager;

		/* Seq Logging */
		public static LoggingLevelSwitch SeqLoggingLevelSwitch { get; set; } = new LoggingLevelSwitch(LogEventLevel.Warning);

		/* Log4Net */
		private const string DesktopToken = "MIRU";
		#region Configure Log4Net service

		/// <summary>
		/// Sets up Serilog, then makes sure the log4net config file exists and contains both the
		/// DiagnosticAppender and the "Diagnostics" logger, loads it, and installs a log4net-backed
		/// App logger; anything that uses App.Logger depends on this having run.
		/// </summary>
		[Localizable(false)]
		public static void ConfigureLogger()
		{
			/* Serilog */
			ConfigureSeqLogging();

			/* Log4Net */
			if (!Directory.Exists(Locations.ErrorLogsRoot))
				Directory.CreateDirectory(Locations.ErrorLogsRoot);

			// The config file sits directly in the error-logs root, created above if it was
			// absent.
			string errorLogsConfigPath = Path.Combine(Locations.ErrorLogsRoot, string.Format("{0}.xml", "Melbevo"));

			{
				bool rewriteLogConfig = false;
				if (File.Exists(errorLogsConfigPath))
				{
					var currentConfig = File.ReadAllText(errorLogsConfigPath);
					// This is a plain substring check: a file missing either marker is replaced
					// whole by the embedded release config, so any local edits in it are lost.
					if (!currentConfig.Contains("DiagnosticAppender") || !currentConfig.Contains("logger name=\"Diagnostics\""))
						rewriteLogConfig = true;
				}
				else
					rewriteLogConfig = true;

				if (rewriteLogConfig)
					File.WriteAllText(errorLogsConfigPath, Properties.LogResource.ReleaseLogConfig);
			}
			// log4net reads the file once here; later edits to it are not picked up by this call.
			XmlConfigurator.Configure(new FileInfo(errorLogsConfigPath));

			App.SetLogger(new Log4NetLogger());

		}

		/// <summary>
		/// Replaces the global Log.Logger. Its minimum level comes from SeqLoggingLevelSwitch
		/// (Warning at start), so changing the switch at run time changes filtering without
		/// rebuilding the logger. Each process start gets a fresh InstanceId. Any failure is only
		/// written to the console, and the earlier Log.Logger stays in place.
		/// </summary>
		private static void ConfigureSeqLogging()
		{
			try
			{
				var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

				Log.Logger = new LoggerConfiguration()
					.MinimumLevel.ControlledBy(SeqLoggingLevelSwitch)
					.Enrich.FromLogContext()
					.Enrich.WithProcessId()
					.Enrich.WithProcessName()
					.Enrich.WithThreadId()
					.Enrich.WithThreadName()
					.Enrich.WithEnvironmentUserName()
					.Enrich.WithMachineName()
					.Enrich.WithProperty("Application", "Melbevo")
					.Enrich.WithProperty("AppFileVersion", version.FileVersion)
					.Enrich.WithProperty("InstanceId", Guid.NewGuid())
					.Enrich.WithExceptionDetails()
					.WriteTo.Seq("https://seq.logging.example", LogEventLevel.Verbose, 1000, null, "YOUR_SEQ_API_KEY",
						null, null, 262144, SeqLoggingLevelSwitch)
					.CreateLogger();

				// An empty handler discards Serilog's own internal error messages instead of
				// surfacing them.
				SelfLog.Enable(msg => { });

				// At the starting Warning level this Debug event is filtered out unless the switch
				// has been lowered.
				Log.Debug("Serilog Configured");

			}
			catch(Exception ex)
			{
				Console.WriteLine(ex);
			}
			
		}

		#endregion

		public override void Load()
		{
			// Must come first, because the handlers wired below log through App.Logger.
			ConfigureLogger();

			#region JSServices

			// A logger injected into another service is named after that service's type, with a
			// leading "I" removed: a dependency of IFooService gets "FooService". A direct request
			// from the kernel gets an unnamed logger.
			Bind<JS.Common.Logging.ILogger>().ToMethod<Log4NetLogger>(c =>
			{
				if (c.Request.ParentRequest == null)
					return (new Log4NetLogger());

				string name = c.Request.ParentRequest.Service.Name;
				if (name.StartsWith("I"))
					name = name.Substring(1, name.Length - 1);

				return (new Log4NetLogger(name));
			});

			Bind<IDeviceLoggerProvider>().To<Log4NetLoggerProvider>();
			Bind<IDeviceLogger>().To<Log4NetDeviceLogger>();

			// Transient: each request builds a new provider that reads the activation file and
			// talks to the license server.
			Bind<LicenseProvider<AltaLicense>>().ToMethod<LocalLicenseProvider<AltaLicense>>(c =>
				new LocalLicenseProvider<AltaLicense>(Locations.ActivationFile, 
					new LicenseServer(new HttpServer()), 
					new UniqueIdRegistrationProvider(DesktopToken, string.Empty), 
					MelbevoPlatform.MelbevoStandard));

            // Built once; the provider is added before the manager is handed out.
            Bind<MelbevoLicenseManager>().ToMethod(c =>
            {
                var provider = c.Kernel.Get<LicenseProvider<AltaLicense>>();
                var licenseManager = new MelbevoLicenseManager();
                licenseManager.AddLicenseProvider(provider);
                return licenseManager;
            }).InSingletonScope();

            // Not scoped itself, but it resolves the singleton MelbevoLicenseManager, so both
            // bindings return the same instance.
            Bind<ILicenseManager>().ToMethod(c => c.Kernel.Get<MelbevoLicenseManager>());

			// Returns whatever App.Locator holds at the moment of resolution.
			Bind<IViewModelLocator>().ToMethod(c => App.Locator);
			Bind<IViewFactory>().ToMethod(c => new ViewFactory()).InSingletonScope();
            // Both interfaces share the one singleton ViewFactory; the cast throws if that object
            // does not implement ILightboxFactory.
            Bind<ILightboxFactory>().ToMethod(c => (ILightboxFactory)c.Kernel.Get<IViewFactory>());

			Bind<ISettings>().To<AppSettings>().InSingletonScope();

			// Lets components take the kernel itself as a dependency.
			Bind<IKernel>().ToMethod(c => c.Kernel);

			Bind<IFile>().To<FileEx>().InSingletonScope();
			Bind<IDirectory>().To<DirectoryEx>().InSingletonScope();
			Bind<IPath>().To<PathEx>().InSingletonScope();
			// Composed from the three singleton wrappers, so every FileSystem consumer shares
			// them.
			Bind<FileSystem>().ToMethod(c => new FileSystem(c.Kernel.Get<IFile>(), c.Kernel.Get<IDirectory>(), c.Kernel.Get<IPath>())).InSingletonScope();
			Bind<ISpatialScreenServices>().To<SpatialScreenServicesManager>();
			// ApplicationSettingsManager.Load runs once, on first resolution.
			Bind<IApplicationSettingsManager>().ToMethod(c => ApplicationSettingsManager.Load(new Log4NetLogger(nameof(ApplicationSettingsManager)))).InSingletonScope();
			// Resolved through the module's Kernel property and returns the Provider of the
			// singleton manager on each request.
			Bind<IApplicationSettingsProvider>().ToMethod(c => Kernel.Get<IApplicationSettingsManager>().Provider);

			#endregion

			#region Monitoring devices
			// Created eagerly during Load rather than through the kernel; this module owns it.
			_settingsManager = new SettingsManager();
			#endregion

			#region Event wiring		

			NotificationHub.UserNotificationRequest += OnUserNotificationRequested;
			NotificationHub.ToastNotificationRequest += OnToastNotificationRequested;

			// Registered with this module as recipient; only the "ConfirmShutdown" notification
			// acts on it.
			Messenger.Default.Register<NotificationMessage>(this, OnShutDownRequested);
			#endregion
		}

		/// <summary>
		/// On "ConfirmShutdown" all three subscriptions are detached, so later notifications are no
		/// longer logged; any other notification text is ignored.
		/// </summary>
		private void OnShutDownRequested(NotificationMessage notificationMessage)
		{
			if (notificationMessage.Notification == "ConfirmShutdown")
			{
				NotificationHub.UserNotificationRequest -= OnUserNotificationRequested;
				NotificationHub.ToastNotificationRequest -= OnToastNotificationRequested;

				Messenger.Default.Unregister<NotificationMessage>(this, OnShutDownRequested);
			}
		}

		public override void Unload()
		{
			NotificationHub.UserNotificationRequest -= OnUserNotificationRequested;
			NotificationHub.ToastNotificationRequest -= OnToastNotificationRequested;

			base.Unload();
		}

		/// <summary>
		/// Error toasts log at Warn level; every other severity logs at Info. The cast to
		/// Notification to read Message throws if the concrete type is different.
		/// </summary>
		private void OnToastNotificationRequested(object sender, NotificationEventArgs<ToastNotification> e)
		{
			if (e.Notification.Severity == NotificationSeverity.Error)
			{
				App.Logger.WarnFormatted("TOAST NOTIFICATION: {0}", new object[] { e.Notification.Caption });
				App.Logger.WarnFormatted("TOAST NOTIFICATION MSG: {0}", new object[] { ((Mvvm.Overlay.Notification.Notification)e.Notification).Message });
			}
			else if (e.Notification.Severity == NotificationSeverity.Warning)
			{
				App.Logger.InfoFormatted("TOAST NOTIFICATION: {0}", new object[] { e.Notification.Caption });
				App.Logger.InfoFormatted("TOAST NOTIFICATION MSG: {0}", new object[] { ((Mvvm.Overlay.Notification.Notification)e.Notification).Message });
			}
			else
			{
				App.Logger.InfoFormatted("TOAST NOTIFICATION: {0}", new object[] { e.Notification.Caption });
				App.Logger.InfoFormatted("TOAST NOTIFICATION MSG: {0}", new object[] { ((Mvvm.Overlay.Notification.Notification)e.Notification).Message });
			}

			// No action for the generic toast notification at this time.
		}

		/// <summary>
		/// Warning logs the caption as Info and the message as Warn and plays Hand; Error logs both
		/// as Warn and plays Asterisk; any other severity logs at Info and plays no sound. The
		/// Warning and Error branches still play the sound when App.Logger is null.
		/// </summary>
		private void OnUserNotificationRequested(object sender, NotificationEventArgs<UserNotification> e)
		{
			switch (e.Notification.Severity)
			{
				case NotificationSeverity.Warning:
					if (App.Logger != null)
					{
						App.Logger.InfoFormatted("WARN NOTIFICATION: {0}", new object[] { e.Notification.Caption });
						App.Logger.WarnFormatted("WARN NOTIFICATION MSG: {0}", new object[] { e.Notification.Message });
					}
					SystemSounds.Hand.Play();
					break;
				case NotificationSeverity.Error:
					if (App.Logger != null)
					{
						App.Logger.WarnFormatted("ERROR NOTIFICATION: {0}", new object[] { e.Notification.Caption });
						App.Logger.WarnFormatted("ERROR NOTIFICATION MSG: {0}", new object[] { e.Notification.Message });
					}
					SystemSounds.Asterisk.Play();
					break;
				default:
					App.Logger.InfoFormatted("USER NOTIFICATION: {0}", new object[] { e.Notification.Caption });
					App.Logger.InfoFormatted("USER NOTIFICATION MSG: {0}", new object[] { e.Notification.Message });
					break;
			}
		}

		/// <summary>
		/// Disposes the settings manager once and clears it, detaches the hub handlers, then
		/// disposes the base. Finally it flushes the global Serilog logger so batched events are
		/// sent. After this, Log.Logger is closed for the whole process.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_settingsManager != null)
				{
					_settingsManager.Dispose();
					_settingsManager = null;
				}

				NotificationHub.UserNotificationRequest -= OnUserNotificationRequested;
				NotificationHub.ToastNotificationRequest -= OnToastNotificationRequested;
			}

			base.Dispose(disposing);

			/* Serilog */
			Log.CloseAndFlush();
		}
	}
}
