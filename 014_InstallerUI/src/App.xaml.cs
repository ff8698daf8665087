/*
 * Sends unhandled exceptions from the WPF application to the installer's shared log. Startup hooks
 * the app-domain handler, and both handlers pass the exception to one method that writes it only
 * once MelbevoInstaller.Logger has been assigned.
 */
using InstallerUI.ViewModels;
using InstallerUI.Views;
using System;
using System.Windows;
using System.Windows.Threading;

namespace InstallerUI
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		#region Event Handlers

		private void OnApplicationExit(object sender, ExitEventArgs e)
		{
		}

		private void OnApplicationStartup(object sender, StartupEventArgs e)
		{
			var currentDomain = AppDomain.CurrentDomain;
			currentDomain.UnhandledException += WhenUnhandledExceptionOccurs;
		}

		private void WhenUnhandledDispatcherExceptionOccurs(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			WriteExceptionToLog(e.Exception);
		}

		private void WhenUnhandledExceptionOccurs(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject is typed as object, so a thrown value that is not an Exception is
			// skipped rather than logged.
			if (e.ExceptionObject is Exception exception)
			{
				WriteExceptionToLog(exception);
			}
		}

		private void WriteExceptionToLog(Exception exception)
		{
			if (MelbevoInstaller.Logger != null)
			{
				MelbevoInstaller.Logger.Error(exception.Message, exception);
			}
		}

		#endregion

	}
}
