using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.Messaging;
using ELBELIA.PluginManager.Properties;
using ELBELIA.PluginManager.Views;
using ELBELIA.Plugins;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ELBELIA.PluginManager.ViewModels
{
	public class MainWindowViewModel : OverlayHostViewModel
	{

		private readonly IDispatcher _dispatcher;
		private readonly IViewManager _viewManager;
		private IView _content;

	    private string _versionNumber;
		private MainScreenViewModelBase _contentViewModel;
		private ICommand _goBackCommand;
		private bool _lastBack;
		private ICommand _showCreatePluginCommand;


		/// <summary>
		/// Registers for screen-change messages before any navigation happens, because the startup
		/// switch below may already send or handle screen messages.
		/// </summary>
		public MainWindowViewModel(
            IViewManager viewManager, 
            IViewModelLocator locator,
            IDispatcher dispatcher)
			: base(viewManager, locator, "__defaultHost")
		{
			Messenger.Default.Register<MainScreenMessage>(this, WhenMainContentMessageReceived);
			_viewManager = viewManager;
			_dispatcher = dispatcher;

            VersionNumber = IsInDesignMode
                                ? "1.0.0"
                                : GetVersion();

			// GetCommandLineArgs always puts the executable path first, so removing index 0 leaves
			// only the user-supplied arguments.
			List<string> args = new List<string>(Environment.GetCommandLineArgs());
			// First item in the list is the executable path and we don't care about it here.
			args.RemoveAt(0);

			Arguments cliArgs = new Arguments(args);
			switch (cliArgs.Action)
			{
				case Arguments.StartupAction.None:
				{
					// Nothing special was passed, just show the installed plugins screen.
					ShowInstalledPluginsScreen();
				} break;

				// Active and Install share the same install path; Repair below also reuses it with
				// the same manifest file.
				case Arguments.StartupAction.Active:
				case Arguments.StartupAction.Install:
				{
					PreparePluginInstall(cliArgs.ManifestFile);
				} break;

				case Arguments.StartupAction.Uninstall:
				{
					UserNotification.SendError("TODO - uninstall.", "TODO");
					ShowInstalledPluginsScreen();
				} break;

				case Arguments.StartupAction.Repair:
				{
					PreparePluginInstall(cliArgs.ManifestFile);
				} break;

				case Arguments.StartupAction.Output:
				{
					UserNotification.SendWarning("Not sure why we would need this.", "TODO");
				} break;
					
				default:
				{
					ShowInstalledPluginsScreen();
				} break;
			}
		}

		/// <summary>
		/// Returns the file product version of this assembly, or null when the location is empty or
		/// reading it throws; failures are logged, not rethrown.
		/// </summary>
		private string GetVersion()
		{
			try
			{
				string assemblyPath = Assembly.GetExecutingAssembly().Location;
				if (!String.IsNullOrEmpty(assemblyPath))
				{
					string version = FileVersionInfo.GetVersionInfo(assemblyPath).ProductVersion;
					return version;
				}
			}
			catch (Exception ex)
			{
				Core.Logger.Error(ex.Message, ex);
			}
			return null;
		}

		private void ShowInstalledPluginsScreen()
		{
			MainScreenMessage msg = new MainScreenMessage("InstalledPlugins");
			HandleMainScreenMessage(msg);
		}

		/// <summary>
		/// Async void so it can be started from the constructor; every failure must be caught here
		/// because nothing awaits it. The progress overlay is hidden in finally on both success and
		/// error.
		/// </summary>
		private async void PreparePluginInstall(string mppFile)
		{
			// show a progress indicator
			var infoMsg = ProgressOverlayMessage.Show(Resources.UnpackingPluginFileProgressMessage, true);

			Core.Logger.Debug("Prepare Plugin Install started.");
			try
			{
				var packageFilePath = mppFile;
				Core.Logger.DebugFormatted("mppFile: {0}", mppFile);
				
				PluginManifest manifest = null;

				// A .json argument is a manifest, so the installed package path is derived from
				// it; any other extension is treated as the package file itself. The comparison is
				// case-sensitive, so ".JSON" takes the package route.
				if (".json".Equals(Path.GetExtension(mppFile))) // the old method is to pass just the manifest and figure it out from there.
				{
					Core.Logger.DebugFormatted("Getting manifest from file");
					manifest = PluginManifest.FromFile(mppFile);
					if (manifest != null)
						Core.Logger.DebugFormatted("manifest display name: {0}", manifest.DisplayName);
					packageFilePath = MelbevoPluginPackage.GetInstalledPackagePath(manifest);
					Core.Logger.DebugFormatted("bundle file path: {0}", packageFilePath);
				}

				MelbevoPluginPackage package;
				try
				{
                    package = await ExtractMpbFileAsync(packageFilePath);
				}
				catch (InvalidOperationException)
				{
					// If the package does not exist, build one from the manifest alone.
					package = new MelbevoPluginPackage(manifest, null);
				}

                // Only a package with a manifest can take the no-activation route: a matching
                // developer key, or a GrainGage plugin whose name lacks "H3GrainGage". && binds
                // tighter than ||, so the name test applies only to the GrainGage check.
                // Everything else, including a null manifest, goes to activation.
                if (package.Manifest != null &&
                    (package.Manifest.DeveloperKey == "We Are Watching" ||
                     package.Manifest.PluginType == PluginType.GrainGage && !package.Manifest.PluginName.Contains("H3GrainGage")))
                {
					// Proprietary license parameters, do not activate.
					HandleMainScreenMessage(new MainScreenMessage("InstallPlugin"));
                } else
                {
					// New Embedded License parameters, activate.
					HandleMainScreenMessage(new MainScreenMessage("ActivationMethod"));
                }
				// Sent after the next screen is chosen so that screen's view model can receive the
				// package.
				Messenger.Default.Send(package);
			}
			catch (Exception ex)
			{
				Core.Logger.Error(ex.Message, ex);
				UserNotification.SendError(
					Resources.PluginUnpackFailureErrorMessage,
					Resources.Error,
					UserNotificationAction.ForAction(() => ShowInstalledPluginsScreen(), Resource.Ok));
			}
			finally
			{
				// hide the progress indicator.
				infoMsg.RequestHide(OverlayMessageResult.OK);
			}
		}

        private Task<MelbevoPluginPackage> ExtractMpbFileAsync(string mppFile)
        {
            return Task.Run(() =>
            {
                var package = new MelbevoPluginPackage(mppFile);
                package.Open();
                return package;
            });
        }

        #region Public Properties

        public IViewManager ViewManager
		{
			get { return _viewManager; }
		}

		public IDispatcher Dispatcher
		{
			get { return _dispatcher; }
		}

		public String VersionNumber
		{
			get { return _versionNumber; }
			set
			{
				_versionNumber = value; RaisePropertyChanged(() => VersionNumber);
			}
		}

		public IView Content
		{
			get { return _content; }
			set
			{
				_content = value;
				RaisePropertyChanged(() => Content);
			}
		}

		public MainScreenViewModelBase ContentViewModel
		{
			get { return _contentViewModel; }
			set
			{
				_contentViewModel = value;
				RaisePropertyChanged(() => ContentViewModel);
				RaisePropertyChanged(() => ShowBackButton);
			}
		}

		#endregion

		#region Navigate Back navigation

		public ICommand GoBackCommand
		{
			get
			{
				return _goBackCommand ??
					   (_goBackCommand = new RelayCommand(GoBack, CanGoBack));
			}
		}

		public bool ShowBackButton
		{
			get
			{
				return CanGoBack();
			}
		}

		#endregion


		#region Create Melbevo Plugin Package wizard

		public ICommand ShowCreatePluginCommand
		{
			get
			{
				return _showCreatePluginCommand ?? (_showCreatePluginCommand =
					new RelayCommand(ShowCreatePluginScreen, CanShowCreatePluginScreen));
			}
		}

		private bool CanShowCreatePluginScreen()
		{
			if (ContentViewModel is PluginCreatorViewModel)
			{
				// This view is already being shown.
				return false;
			}
			return true;
		}

		private void ShowCreatePluginScreen()
		{
			// The view type name must match what the view manager registers, spelling included.
			MainScreenMessage msg = new MainScreenMessage("PuginCreator");
			msg.AllowBack = true;
			msg.Send();
		}


		#endregion

		#region Methods

		/// <summary>
		/// Besides answering, this raises ShowBackButton whenever the result changes from the last
		/// call, keeping the bound button in step with the command state. An open overlay returns
		/// false without updating _lastBack.
		/// </summary>
		private bool CanGoBack()
		{
			bool wasValid = _lastBack;

			if (Overlay != null && Overlay.IsVisible)
			{
				// Any active overlay disables our back button.
				return false;
			}

			// The bottom stack entry is the start screen, so at least two entries are needed to
			// have somewhere to return to.
			if (ContentViewModel != null &&
				ContentViewModel.AllowsBack &&
				ViewManager.ViewStack.Count > 1)
			{
				_lastBack = true;
				if (_lastBack != wasValid)
				{
					RaisePropertyChanged(() => ShowBackButton);
				}
				return true;
			}
			_lastBack = false;
			if (_lastBack != wasValid)
			{
				RaisePropertyChanged(() => ShowBackButton);
			}
			return false;
		}

		private void GoBack()
		{
			MainScreenMessage msg = new MainScreenMessage("GoBack");
			HandleMainScreenMessage(msg);
		}

		/// <summary>
		/// Messages can arrive from background threads; view changes must run on the dispatcher
		/// thread, so they are marshalled there when needed.
		/// </summary>
		private void WhenMainContentMessageReceived(MainScreenMessage msg)
		{
			if (Dispatcher.CheckAccess())
			{
				HandleMainScreenMessage(msg);
			}
			else
			{
				Dispatcher.Invoke(() => { HandleMainScreenMessage(msg); });
			}
		}

		/// <summary>
		/// GoBack pops the stack and shows the new top. Any other message replaces the current
		/// content, optionally dropping the current view from the stack first when it is the top
		/// entry, and optionally pushing the new view.
		/// </summary>
		private void HandleMainScreenMessage(MainScreenMessage msg)
		{
			if (msg.ViewType == "GoBack")
			{
				if (ViewManager.ViewStack.Count > 1) //1 instance is always "start".
				{
					ViewManager.ViewStack.Pop();
					Content = ViewManager.ViewStack.Peek();
					ContentViewModel = Content.DataContext as MainScreenViewModelBase;
					return;
				}
				Core.Logger.Warn("Received navigate back message but there is not a screen to navigate back to");
				return;
			}

			// This screen was changed to, not navigated back to...
			// We must check to see if we clear the back stack.
			if (msg.RemoveCurrentFromBackStack &&
				ViewManager.ViewStack.Count > 0 &&
				Content == ViewManager.ViewStack.Peek())
			{
				IView removeOldView = ViewManager.ViewStack.Pop();
				Core.Logger.DebugFormatted("Removed {0} from back stack", removeOldView);
			}

			// This is the case where a screen needs a view with a model that is passed in the create step.
			ContentViewModel = msg.ViewModel;
			Content = ViewManager.Get(msg.ViewType, msg.ViewModel);

			// This is a generic cast match if they did not pass this in.
			if (ContentViewModel == null && Content != null)
			{
				ContentViewModel = Content.DataContext as MainScreenViewModelBase;
			}

			if (msg.AllowBack && ContentViewModel != null)
			{
				ContentViewModel.AllowsBack = true;
			}
			if (msg.AddToBackStack)
			{
				ViewManager.ViewStack.Push(Content);
			}

			RaisePropertyChanged(() => ShowBackButton);
		}

        #endregion
    }
}
