/*
 * Edits the folder where backup logs are written, which is stored in
 * Settings.Default.BacklogsDirectory. The path is loaded on construction, on view load and on
 * undo, and it can be typed or picked with a folder dialog. Each change recomputes IsDirty against
 * the last loaded or saved path, and IsInvalid from whether the folder exists. Once OnCreate has
 * set the parent, those flags are reported to it, so the setup list knows which children have
 * changes or errors.
 */
using System.Globalization;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Properties;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;

using System.IO;
using System.Threading.Tasks;
using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta.ViewModels.Setup;

[Injectable(InjectAs.Transient)]
public sealed partial class BackupLogSetupViewModel
	: ViewModelBase, IPreferenceSetupItem, IParentedSettingPanelItem
{
	[ObservableProperty]
	private string _fileLocation;

	private string _initialLocation;

	[ObservableProperty]
	private bool _isDirty;

	[ObservableProperty]
	private bool _isInvalid;

	public BackupLogSetupViewModel()
	{
		OnLoad();
	}


	/// <summary>
	/// The current parent of this Setup Item
	/// </summary>
	public IPersistableSetupList? Parent { get; private set; }


	/// <summary>
	/// The current parent of this Setup Item
	/// </summary>
	ISettingPanelItem? IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;


	/// <summary>
	/// Attempts to perform any additional actions needed when this item is
	/// attached to a parent presenter.
	/// </summary>
	public void OnCreate(IPersistableSetupList parent)
	{
		Parent = parent;
	}


	public Task Save()
	{
		SaveFileLocation();
		// Moving the baseline means later edits are compared with the path just saved.
		_initialLocation = FileLocation;
		return Task.CompletedTask;
	}


	public void Undo()
	{
		OnLoad();
		IsDirty = false;
	}


	[RelayCommand]
	private void Browse()
	{
		System.Windows.Forms.FolderBrowserDialog openFolderDialog = new() { SelectedPath = FileLocation };
		System.Windows.Forms.DialogResult result = openFolderDialog.ShowDialog();
		// Only OK or Yes takes the chosen folder; cancelling leaves the path as it was.
		if (result is System.Windows.Forms.DialogResult.OK or System.Windows.Forms.DialogResult.Yes)
		{
			FileLocation = openFolderDialog.SelectedPath;
		}
	}


	private void OnLoad()
	{
		// The chained assignment sets _initialLocation before FileLocation, so the change handler
		// compares equal values and IsDirty ends up false.
		FileLocation = _initialLocation = Settings.Default.BacklogsDirectory;
	}


	[RelayCommand]
	private void SaveFileLocation()
	{
		Settings.Default.BacklogsDirectory = FileLocation;
		Settings.Default.Save();
		UserNotificationPost.SendSuccess(string.Format(CultureInfo.CurrentCulture, Resource.BackupLogSetupViewModel_SaveBackupLogFileLocation_Backup_logs_will_now_be_saved_to__0_,
									FileLocation), Resource.BackupLogSetupViewModel_SaveBackupLogFileLocation_Backup_Log_Location_Updated);
		IsDirty = false;
	}


	/// <summary>
	/// Runs when the view loads to handle the initial loading of all these
	/// properties
	/// </summary>
	[RelayCommand]
	private void ViewLoaded()
	{
		OnLoad();
	}


	partial void OnFileLocationChanged(string value)
	{
		IsDirty = _initialLocation != value;
		IsInvalid = !Directory.Exists(value);
	}


	partial void OnIsDirtyChanged(bool value)
	{
		// Before OnCreate there is no parent, so flag changes raised during construction go
		// unreported.
		if (Parent is not null)
		{
			if (value)
			{
				Parent.AddDirtyChild(this);
			}
			else
			{
				Parent.RemoveDirtyChild(this);
			}
		}
	}


	partial void OnIsInvalidChanged(bool value)
	{
		if (Parent is not null)
		{
			if (value)
			{
				Parent.AddInvalidChild(this);
			}
			else
			{
				Parent.RemoveInvalidChild(this);
			}
		}
	}
}
