using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.ViewModels;
using Mvvm.Overlay.ViewModels;
using InstallerUI.Messaging;
using ELBELIA.PluginManager.Messaging;
using ELBELIA.PluginManager.Views;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace InstallerUI.ViewModels
{
	/// <summary>
	/// Hosts the wizard screen and its back stack. Screens change only through MainScreenMessage,
	/// which is handled on the dispatcher thread.
	/// </summary>
	public class MainWindowViewModel : OverlayHostViewModel
	{
		readonly IDispatcher _dispatcher;
		readonly IViewManager _viewManager;

		IView _content;
		MainScreenViewModelBase _contentViewModel;
		ICommand _goBackCommand;
		bool _lastBack;
		IView _overlay;
		string _versionNumber;
		public MainWindowViewModel(IViewManager viewManager, IDispatcher dispatcher)
			: base((IViewFactory)viewManager, ViewModelLocator.Locator, "__defaultHost")
		{
			if (viewManager == null)
			{
				throw new ArgumentNullException("viewManager");
			}
			if (dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher");
			}
			// Registered before the running check, so the Exit message sent below is handled by
			// this instance and replaces the content.
			Messenger.Default.Register<MainScreenMessage>(this, WhenMainContentMessageReceived);
			_viewManager = viewManager;
			_dispatcher = dispatcher;
			// Design mode has no installed assembly to read, so a fixed placeholder is shown.
			VersionNumber = IsInDesignMode ? "1.0.0" : GetVersion();
			MelbevoInstaller.Logger.Info("Determining if Melbevo is currently running.");
			if (DetermineMelbevoRunning())
			{
				MelbevoInstaller.Logger.Info("Showing User Melbevo is still running and to manually kill it.");
				
				var vm = new ExitViewModel()
				{ExitMessage = "Melbevo is currently running. Please close Melbevo or restart your computer and try again."};
				Messenger.Default.Send(new MainScreenMessage("Exit", vm));
				// Returning here keeps the navigator from starting, so the user stays on the Exit
				// screen.
				return;
			}
			InstallationNavigator.Start();

		}

		/// <summary>
		/// Determine if Melbevo is running
		/// </summary>
		
		bool DetermineMelbevoRunning()
		{
			// Kills every other process whose name contains "Melbevo", then scans again. Returns
			// true only if one survives the kill and the wait. The installer's own process is
			// skipped by id, because its name can match too.
			var stillRunning = false;
			var currentProcess = Process.GetCurrentProcess();
			MelbevoInstaller.Logger.InfoFormatted($"CurrentProcess Name: {currentProcess.ProcessName} ID: {currentProcess.Id} SessionID:{currentProcess.SessionId}");
			var melbevoProcs = Process.GetProcesses().ToList().Where(p => p.ProcessName.Contains("Melbevo")).ToList();
			foreach (var melbevoProc in melbevoProcs)
			{
				MelbevoInstaller.Logger.InfoFormatted("Process Name: '{0}' id: {1} session: {2}", melbevoProc.ProcessName,
					melbevoProc.Id,melbevoProc.SessionId);
				if (melbevoProc.ProcessName.Contains("Melbevo") && melbevoProc.Id != currentProcess.Id)
				{
					MelbevoInstaller.Logger.InfoFormatted("Melbevo id({1}) is running and will attempt to kill it. CurrentProcess.id:{0} process.count{2}",currentProcess.Id,melbevoProc.Id,melbevoProcs.Count);
					try
					{
						melbevoProc.Kill();
						// Waits up to 60 seconds per process, so several stuck processes can hold up
						// startup for minutes.
						melbevoProc.WaitForExit(60000);
					}
					catch (Exception ex)
					{
						MelbevoInstaller.Logger.InfoFormatted("Could not kill Melbevo id({0}): {1}", melbevoProc.Id, ex.Message);
					}
				}
			}
			//check for still running
			melbevoProcs = Process.GetProcesses().ToList().Where(p => p.ProcessName.Contains("Melbevo")).ToList();
			foreach (var melbevoProc in melbevoProcs)
			{
				MelbevoInstaller.Logger.InfoFormatted("Process: {0} id: {1}", melbevoProc.ProcessName, melbevoProc.Id);
				if (melbevoProc.ProcessName.Contains("Melbevo") && melbevoProc.Id != currentProcess.Id)
				{
					MelbevoInstaller.Logger.InfoFormatted("Melbevo is still running after trying to kill it. CurrentProcess.id:{0} process.id{1},process.count{2}", currentProcess.Id, melbevoProc.Id,melbevoProcs.Count);
					stillRunning = true;
				}
			}
			return stillRunning;
		}

		/// <summary>
		/// Gets or sets the content
		/// </summary>		
		public IView Content
		{
			get { return _content; }
			set
			{
				_content = value;
				RaisePropertyChanged(() => Content);
			}
		}

		/// <summary>
		/// Gets or sets the content view model
		/// </summary>		
		public MainScreenViewModelBase ContentViewModel
		{
			get { return _contentViewModel; }
			set
			{
				_contentViewModel = value;
				RaisePropertyChanged(() => ContentViewModel);
				// Whether the back button shows depends on the view model's AllowsBack, so a new
				// view model must refresh it.
				RaisePropertyChanged(() => ShowBackButton);
			}
		}

		/// <summary>
		/// Gets the dispatcher.
		/// </summary>
		public IDispatcher Dispatcher
		{
			get { return _dispatcher; }
		}

		/// <summary>
		/// Gets the go back command
		/// </summary>
		public ICommand GoBackCommand
		{
			get { return _goBackCommand ?? (_goBackCommand = new RelayCommand(GoBack, CanGoBack)); }
		}
		/// <summary>
		/// Gets or sets the overlay
		/// </summary>		
		public IView Overlay
		{
			get { return _overlay; }
			set
			{
				_overlay = value;
				RaisePropertyChanged(() => Overlay);
			}
		}

		/// <summary>
		/// Gets a value indicating whether to show the back button
		/// </summary>		
		public bool ShowBackButton
		{
			// CanGoBack can raise a ShowBackButton change from inside this getter when its result
			// differs from the last call.
			get { return CanGoBack(); }
		}


		/// <summary>
		/// Gets or sets the version number
		/// </summary>		
		public string VersionNumber
		{
			get { return _versionNumber; }
			set
			{
				_versionNumber = value;
				RaisePropertyChanged(() => VersionNumber);
			}
		}

		/// <summary>
		/// Gets the view manager
		/// </summary>		
		public IViewManager ViewManager
		{
			get { return _viewManager; }
		}

		/// <summary>
		/// _lastBack remembers the last result, so a change is announced only when the value
		/// actually flips. Unchanged calls raise no event, which stops the binding from looping.
		/// </summary>
		bool CanGoBack()
		{
			// Store last value
			bool last = _lastBack;

			if (Overlay != null && Overlay.IsVisible)
			{
				// If overlay is visible then it's not possible to go back
				return false;
			}
            
			// The stack must hold the current view plus at least one earlier view to go back to.
			if (ContentViewModel != null && ContentViewModel.AllowsBack && ViewManager.ViewStack.Count > 1)
			{
				// Only show button if current view allows it and if there is a new view to go back to
				_lastBack = true;

                if (_lastBack != last)
				{
					RaisePropertyChanged(() => ShowBackButton);
				}

				return true;
			}

			_lastBack = false;

            if (_lastBack != last)
			{
				RaisePropertyChanged(() => ShowBackButton);
			}

			return false;
		}

		/// <summary>
		/// Returns null when the location is empty or reading the file version throws, so the
		/// version label then shows nothing.
		/// </summary>
		string GetVersion()
		{
			try
			{
				string path = Assembly.GetExecutingAssembly().Location;

				if (!string.IsNullOrEmpty(path))
				{
					return FileVersionInfo.GetVersionInfo(path).ProductVersion;
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		void GoBack()
		{
			HandleMainScreenMessage(new MainScreenMessage("GoBack"));
		}

		void HandleMainScreenMessage(MainScreenMessage msg)
		{
			if (msg.ViewType == "GoBack")
			{
				// With only one view on the stack, GoBack does nothing. The first screen is never
				// popped.
				if (ViewManager.ViewStack.Count > 1)
				{
					ViewManager.ViewStack.Pop();
					Content = ViewManager.ViewStack.Peek();
					ContentViewModel = Content.DataContext as MainScreenViewModelBase;
				}

				return;
			}

			// The view is dropped only when it is the top of the stack. Otherwise an unrelated
			// entry would be popped.
			if (msg.RemoveCurrentFromBackStack && ViewManager.ViewStack.Count > 0 && Content == ViewManager.ViewStack.Peek())
			{
				ViewManager.ViewStack.Pop();
			}

			// Set before Content so that ViewManager.Get gets this view model. When null, the
			// model is taken from the view's DataContext.
			ContentViewModel = msg.ViewModel;
			Content = ViewManager.Get(msg.ViewType, msg.ViewModel);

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
				// Pushed after the view is built, so the stack's top is always the view on screen.
				ViewManager.ViewStack.Push(Content);
			}

			RaisePropertyChanged(() => ShowBackButton);
		}
		
		void WhenMainContentMessageReceived(MainScreenMessage msg)
		{
			if (Dispatcher.CheckAccess())
			{
				HandleMainScreenMessage(msg);
			}
			else
			{
				// Invoke is synchronous, so the sender blocks until the UI thread has switched
				// screens.
				Dispatcher.Invoke(new Action(() => HandleMainScreenMessage(msg)));
			}
		}



	}
}
