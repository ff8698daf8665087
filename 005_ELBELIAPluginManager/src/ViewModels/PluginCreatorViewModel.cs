/*
 * Backs a form for building a plugin package. The user fills the manifest fields by hand, or by
 * loading an existing .json manifest or .mpb package, and collects data files through AddFile.
 * CreatePackage parses the two version strings, gathers file names and full paths from PluginFiles
 * (plus the image if it is not already listed), infers the file type, builds a PluginManifest and
 * validates it. It then hands the manifest to CreatePackageAsync, which writes the .mpb and a
 * matching .json into a PluginExports folder under the app data root on a worker thread. Progress
 * and results reach the user through overlay and notification messages.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.Plugins;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELBELIA.PluginManager.Properties;
using ELBELIA.PluginManager.Messaging;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Properties;
using Mvvm.Overlay;
using ELBELIA.Alta.Views;

namespace ELBELIA.PluginManager.ViewModels
{
	public class PluginCreatorViewModel : MainScreenViewModelBase
	{

		private ICommand _addFileCommand;
		private string _assemblyName;
		private string _imageFilePath;
		private string _loaderName;
		private string _minumumMelbevoVersion;
		private IList<MelbevoPlatform> _melbevoPlatforms;
		private ObservableCollection<PluginFileViewModel> _pluginFiles;
		private string _pluginName;
		private string _pluginToken;
		private PluginType _pluginType;
		private IList<PluginType> _pluginTypes;
		private string _pluginVersion;
		private string _relativeInstallPath;
		private MelbevoPlatform _selectedMelbevoPlatform;
		private string _typeName;
		private ICommand _createPackageCommand;
		private PluginFileType _fileType;
		private ICommand _loadExistingManifest;
		private string _displayName;
		/// <summary>
		/// Starts as a fresh random id, so a new package gets a distinct identifier; loading a
		/// manifest overwrites it with the manifest's id.
		/// </summary>
		private Guid _pluginId = Guid.NewGuid();

		public PluginCreatorViewModel()
		{
			// Reading LoadExistingManifest and CreatePackageCommand here creates both commands
			// once, and later reads return the same instances the buttons hold.
			Buttons = new List<MainScreenButton>
					  {
						  new MainScreenButton
						  {
							  Command = LoadExistingManifest,
							  Icon = ButtonIcons.LoadMpbManifest
						  },
						  new MainScreenButton
						  {
							  Command = CreatePackageCommand,
							  Icon = ButtonIcons.CreatePlugin
						  }
					  };
			// Lets the main window show its back button while this screen is current, provided its
			// view stack holds more than one view.
			AllowsBack = true;
        }

        #region Public Properties

		public ICommand LoadExistingManifest
        {
			get
			{
				return _loadExistingManifest ?? (_loadExistingManifest = new RelayCommand(LoadManifest, CanLoadManifest));
			}
        }

		private bool CanLoadManifest()
		{
			return true;
		}

		private void LoadManifest()
        {
			// The filter shows .json and .mpb files under one entry; the chosen path comes back
			// through the Result event handled by OnOpenFileDialogResult, not from Send.
			OpenFileDialogMsg msg = new OpenFileDialogMsg()
									{
										Filter = String.Format("{0}|*.json;*.mpb",Resources.ManifestFiles),
									};
			msg.Result += OnOpenFileDialogResult;
			msg.Send();
		}

		private void OnOpenFileDialogResult(object sender, OpenFileDialogResult e)
		{
			// Result is a nullable bool, so a cancelled or closed dialog (false or null) leaves
			// the form unchanged.
			if (e.Result != null && e.Result.Value)
			{
				try
				{
					PluginManifest manifest;
					// The extension test is case-sensitive, so only a lower-case .mpb is opened as
					// a package; any other file is read as a JSON manifest.
					if (Path.GetExtension(e.FileName) == ".mpb")
					{
						MelbevoPluginPackage package = new MelbevoPluginPackage(e.FileName);
						package.Open();
						manifest = package.Manifest;
					}
					else
					{
						manifest = PluginManifest.FromFile(e.FileName);
					}
					// A null manifest leaves every field as it was and shows no error.
					if (manifest != null)
					{
						PluginName = manifest.PluginName;
						DisplayName = manifest.DisplayName;
						PluginToken = manifest.PluginToken;
						PluginType = manifest.PluginType;
						// Versions go back into the form as strings, so the same TryParse checks
						// in CreatePackage apply to them; a null version here throws, and the
						// catch below turns that into an error notification.
						PluginVersion = manifest.PluginVersion.ToString();
						PluginId = manifest.PluginId;
						MinumumMelbevoVersion = manifest.MinumumMelbevoVersion.ToString();
						LoaderName = manifest.FullyQualifiedLoaderName;
						AssemblyName = manifest.PluginAssemblyName;
						TypeName = manifest.FullyQualifiedTypeName;
						RelativeInstallPath = manifest.RelativeInstallPath;
						FileType = manifest.PluginFileType;


						// Clearing the file list and image first lets AddFile rebuild both from
						// the manifest, with the first image-extension file becoming ImageFilePath
						// again; PluginName is already set above, so AddFile keeps it.
						PluginFiles = null;
						ImageFilePath = null;
						if (manifest.PluginDataFiles != null)
						{
							foreach (string relativeFilePath in manifest.PluginDataFiles)
							{
								// Data files are listed relative to the install folder, so each is
								// resolved under the plugin directory plus RelativeInstallPath,
								// and GetFullPath normalises segments such as '..'. Example: entry
								// img\logo.png with RelativeInstallPath Foo becomes <plugin
								// dir>\Foo\img\logo.png.
								string full = Path.Combine(Locations.MelbevoPluginDirectory, manifest.RelativeInstallPath, relativeFilePath);
								full = Path.GetFullPath(full);
								AddFile(full);
							}
						}
					}
				}
				catch (Exception ex)
				{
                    // Any failure while opening, parsing or resolving paths becomes an error
                    // notification carrying the exception text; fields set before the failure keep
                    // their new values.
                    UserNotification.SendError(ex.Message, Resources.Error);
                }
			}
		}

		protected ICommand CreatePackageCommand
		{
			get
			{
				return _createPackageCommand ?? (_createPackageCommand =
					new RelayCommand(CreatePackage, CanCreatePackage));
			}
		}

		/// <summary>
		/// Gates the create button: all five text fields must be non-empty and at least one file
		/// must be listed. The version strings are only checked for presence here; their format is
		/// checked in CreatePackage.
		/// </summary>
		private bool CanCreatePackage()
		{
			// Simple validation.
			if (String.IsNullOrEmpty(PluginName)) return false;

			if(String.IsNullOrEmpty(PluginToken)) return false;

            if (String.IsNullOrEmpty(AssemblyName)) return false;

			if (String.IsNullOrEmpty(PluginVersion)) return false; 

			if (String.IsNullOrEmpty(MinumumMelbevoVersion)) return false;

			if (PluginFiles == null || PluginFiles.Count == 0) return false;

			return true;
		}

		/// <summary>
		/// Runs on the UI thread up to the await. The two version parses and ValidateManifest each
		/// stop with a notification before any progress overlay is shown.
		/// </summary>
		private async void CreatePackage()
		{
			Version minMelbevoVersion;
			if (!Version.TryParse(MinumumMelbevoVersion, out minMelbevoVersion))
			{
				UserNotification.SendError(
					Resources.InvalidMelbevoVersion,
					Resources.InvalidManifest);
				return;
			}

			Version pluginVersion;
			if (!Version.TryParse(PluginVersion, out pluginVersion))
			{
				UserNotification.SendError(
					Resources.InvalidPluginVersion,
					Resources.InvalidManifest);
				return;
			}

			// Convert the full path of each file to just the file name.
			IList<string> dataFiles =
					PluginFiles.Select<PluginFileViewModel, string>(file => file.FileName).ToList();
			// The two lists stay index-aligned: the names go into the manifest, and the full paths
			// go to the package builder.
			IList<string> dataFilesWithPaths =
					PluginFiles.Select<PluginFileViewModel, string>(file => file.FilePath).ToList();
			// The image is added only if no listed file has the same file name. Matching is by
			// name alone, so an image with the same name in another folder is not added.
			if (!String.IsNullOrEmpty(ImageFilePath))
			{
				string imgFileName = Path.GetFileName(ImageFilePath);
				if (!dataFiles.Contains(imgFileName))
				{
					dataFiles.Add(imgFileName);
					dataFilesWithPaths.Add(ImageFilePath);
				}
			}

			// Determine what type of plugin files we have.
			foreach (var file in dataFiles)
			{
				// The first file with .py or .dll decides FileType; if none matches, the earlier
				// FileType (default or loaded) is kept. Example: files a.txt, b.py, c.dll give
				// Python.
				string ext = Path.GetExtension(file);
				if (ext == ".py")
				{
					FileType = PluginFileType.Python;
					break;
				}
				if (ext == ".dll")
				{
					FileType = PluginFileType.Dll;
					break;
				}
			}


			// SelectedMelbevoPlatform is the enum's default value when no platform was picked.
			PluginManifest manifest = new PluginManifest
			{
				PluginName = PluginName,
				DisplayName = DisplayName,
				MinumumMelbevoVersion = minMelbevoVersion,
				PluginVersion = pluginVersion,
				FullyQualifiedLoaderName = LoaderName,
				PluginAssemblyName = AssemblyName,
				FullyQualifiedTypeName = TypeName,
				RelativeInstallPath = RelativeInstallPath,
                PluginToken = PluginToken,
				PluginId = PluginId,
				PluginType = PluginType,
				MelbevoPlatform = SelectedMelbevoPlatform,
				PluginDataFiles = dataFiles,
				PluginFileType = FileType,
			};

            try
            {
                MelbevoPluginPackage.ValidateManifest(manifest);
            } catch (Exception ex)
            {
                // The validation exception's own message is shown, and nothing is written.
                UserNotification.SendError(ex.Message, Resources.InvalidManifest);
                return;
            }

            // show a progress indicator
            var infoMsg = ProgressOverlayMessage.Show(null, true);

			// The overlay is hidden in both the success and the failure branch before the
			// notification is sent.
			try
			{
				//create an embedded Melbevo Plugin Bundle.
				var savePath = await CreatePackageAsync(manifest, dataFilesWithPaths);

				// hide the progress indicator.
				infoMsg.RequestHide(OverlayMessageResult.OK);
				UserNotification.SendSuccess(
					String.Format(Resources.FileExportFormateMessage, ".mpb", savePath),
					Resources.Saved);
			} catch (Exception ex)
			{
				// hide the progress indicator.
				infoMsg.RequestHide(OverlayMessageResult.OK);
				UserNotification.SendError(ex.Message, Resources.ExportFailureCaption);
			}
		}

        /// <summary>
        /// All file work runs on a thread-pool thread, and any exception it throws surfaces at the
        /// await in CreatePackage.
        /// </summary>
        private Task<string> CreatePackageAsync(PluginManifest manifest, IList<string> files)
        {
            return Task.Run(() =>
            {
                MelbevoPluginPackage package = new MelbevoPluginPackage(manifest, files.ToArray());
                var exportFolder = Path.Combine(Locations.MelbevoAppDataRoot, "PluginExports");
                if (!Directory.Exists(exportFolder))
                {
                    Directory.CreateDirectory(exportFolder);
                }
                // Example: PluginName Foo with version 1.2.0 gives PluginExports\Foo-1.2.0.mpb. An
                // existing file with that name is deleted first, so exporting the same version
                // again overwrites it.
                string savePath = Path.Combine(exportFolder, manifest.PluginName + "-" + manifest.PluginVersion + ".mpb");
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                package.Save(savePath);

                // We want to save the last version of the manifest that was successfully exported...
                manifest.Save(Path.Combine(exportFolder, manifest.PluginName + "-" + manifest.PluginVersion + ".json"));
                // The .json manifest is written only after the package saves without throwing.
                return savePath;
            });
        }
        #endregion

        #region Plugin Properties

        public PluginFileType FileType
        {
            get { return _fileType; }
            set { _fileType = value; RaisePropertyChanged(() => FileType); }
        }

        /// <summary>
        /// An optional file path to an image file that can be displayed in
        /// the UI.  Should not be absolute. Should relate to one of the entries
        /// in the PluginDataFiles.
        /// </summary>
        public string ImageFilePath
        {
            get { return _imageFilePath; }
            set { _imageFilePath = value; RaisePropertyChanged(() => ImageFilePath); }
        }

        /// <summary>
        /// Optional indexable name of the plugin
        /// </summary>
        public string PluginName
        {
            get { return _pluginName; }
            set { _pluginName = value; RaisePropertyChanged(() => PluginName); }
        }

        /// <summary>
        /// Optional name of the plugin that can be displayed in the UI
        /// </summary>
        public String DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        /// <summary>
        /// Optional enumeration of the type of plugin
        /// </summary>
        public PluginType PluginType
        {
            get { return _pluginType; }
            set { _pluginType = value; RaisePropertyChanged(() => PluginType); }
        }

        /// <summary>
        /// Optional property indicating the minumum version of Melbevo that  
        /// this plugin will work with.
        /// </summary>
        public String MinumumMelbevoVersion
        {
            get { return _minumumMelbevoVersion; }
            set { _minumumMelbevoVersion = value; RaisePropertyChanged(() => MinumumMelbevoVersion); }
        }

        public IList<MelbevoPlatform> MelbevoPlatforms
        {
            get
            {
                // Built once from the enum's values to feed the platform picker.
                return _melbevoPlatforms ?? (_melbevoPlatforms =
                    Enum.GetValues(typeof(MelbevoPlatform)).Cast<MelbevoPlatform>().ToList());
            }
        }
        public MelbevoPlatform SelectedMelbevoPlatform
        {
            get { return _selectedMelbevoPlatform; }
            set { _selectedMelbevoPlatform = value; RaisePropertyChanged(() => SelectedMelbevoPlatform); }
        }

        /// <summary>
        /// Optional version string that can be attached to this plugin and
        /// displayed in the UI
        /// </summary>
        public String PluginVersion
        {
            get { return _pluginVersion; }
            set { _pluginVersion = value; RaisePropertyChanged(() => PluginVersion); }
        }

        public IList<PluginType> PluginTypes
        {
            get
            {
                // Built once from the enum's values to feed the plugin type picker.
                return _pluginTypes ?? (_pluginTypes =
                    Enum.GetValues(typeof (PluginType)).Cast<PluginType>().ToList());
            }
        }

        /// <summary>
        /// Optional opaque string used to license this plugin's use.
        /// </summary>
        public string PluginToken
        {
            get { return _pluginToken; }
            set { _pluginToken = value; RaisePropertyChanged(() => PluginToken); }
        }

		public Guid PluginId
		{
			get { return _pluginId; }
			set { _pluginId = value; RaisePropertyChanged(() => PluginId); }
		}

		public string RelativeInstallPath
		{
			get { return _relativeInstallPath; }
			set { _relativeInstallPath = value; RaisePropertyChanged(() => RelativeInstallPath); }
		}

		public string LoaderName
		{
			get { return _loaderName; }
			set { _loaderName = value; RaisePropertyChanged(() => LoaderName); }
		}

		public string TypeName
		{
			get { return _typeName; }
			set { _typeName = value; RaisePropertyChanged(() => TypeName); }
		}

		public string AssemblyName
		{
			get { return _assemblyName; }
			set { _assemblyName = value; RaisePropertyChanged(() => AssemblyName); }
		}

		/// <summary>
		/// Required set of optional data files relative to install directory that are part of this plugin.
		/// This property will automatically get populated if you call AddFile for each file.
		/// </summary>
		public ObservableCollection<PluginFileViewModel> PluginFiles

		{
			get { return _pluginFiles; }
			set { _pluginFiles = value; RaisePropertyChanged(() => PluginFiles); }
		}

		#endregion

		#region Commands

		public ICommand AddFileCommand
		{
			get
			{
				return _addFileCommand ??
					   (_addFileCommand = new RelayCommand<string>(AddFile));
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates the list on first use and skips a path that is already present, using an
		/// ordinal, case-sensitive comparison. It also wires each item's RemoveRequested, so the
		/// item's own remove command takes it out of PluginFiles.
		/// </summary>
		private void AddFile(string filepath)
		{
			if (PluginFiles == null)
			{
				PluginFiles = new ObservableCollection<PluginFileViewModel>();
			}
			if (PluginFiles.Any(file => file.FilePath.Equals(filepath)))
			{
				// This file is already displayed!
				return;
			}

			PluginFileViewModel file = new PluginFileViewModel(filepath);
			file.RemoveRequested += (sender, args) =>
			{
				PluginFileViewModel targetVM = sender as PluginFileViewModel;
				// Removing a file leaves ImageFilePath and PluginName as they are, even if they
				// were taken from that file.
				PluginFiles.Remove(targetVM);
			};

			string ext = Path.GetExtension(filepath);
			// Only the first image added becomes ImageFilePath; later images are plain data files.
			// Example: adding a.png and then b.jpg keeps a.png.
			if (ImageFilePath == null)
			{
				if (ext == ".jpg" ||
					ext == ".jpeg" ||
					ext == ".png" ||
					ext == ".gif")
				{
					ImageFilePath = filepath;
				}
			}
			// PluginName is filled from the first .py or .dll only while it is null, so an empty
			// string counts as set. Example: C:\x\Tool.dll gives Tool.
			if (PluginName == null)
			{
				if (ext == ".py" || ext == ".dll")
				{
					PluginName = Path.GetFileNameWithoutExtension(filepath);
				}
			}

			// Add the file to the collection.
			PluginFiles.Add(file);
		}

		#endregion
	}
}
