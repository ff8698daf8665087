/*
 * Provides a settings panel item that switches display units between metric and English using two
 * checkboxes that are kept opposite to each other. It marks itself dirty whenever the checked box
 * differs from DevicePropertyFormatter.DisplayUnits, and it reports dirty and invalid changes to
 * the Parent. OnCreate must set Parent before those changes can be reported. Save stores the
 * choice in Settings and in the formatter.
 */
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices.DeviceProperties;
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DorneBex.Core;
using DevicePropertyFormatter = ELBELIA.Devices.DeviceProperties.DevicePropertyFormatter;
using ELBELIA.Alta.Setup;
using DorneBex.Mvvm.ViewModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ELBELIA.Alta.ViewModels.Setup;

[Injectable(InjectAs.Transient)]
public partial class UnitSetupViewModel : ViewModelBase, IPreferenceSetupItem, IParentedSettingPanelItem
{
	[ObservableProperty]
	private bool _englishChecked;

	/// <summary>
	/// Holds the units in effect when the panel was loaded or last saved, and is used in the log
	/// message.
	/// </summary>
	private Units _initialValue;

	[ObservableProperty]
	private bool _isDirty;

	[ObservableProperty]
	private bool _isInvalid;

	[ObservableProperty]
	private bool _metricChecked;

	public UnitSetupViewModel(ILogger<UnitSetupViewModel> logger) : base(logger)
	{
		Name = Resource.UnitSetupViewModel_UnitSetupViewModel_Units;
		// Parent is still null here, so the flag changes made while loading are not reported to
		// any parent.
		OnLoad();
	}

	public string Name { get; set; }

	public IPersistableSetupList Parent { get; private set; }
	ISettingPanelItem IParentedSettingPanelItem.Parent => Parent as ISettingPanelItem;

	public void Undo()
	{
		// Undo reloads from the stored units and then clears the dirty flag.
		OnLoad();
		IsDirty = false;
	}

	public void OnCreate(IPersistableSetupList parent)
	{
		Parent = parent;
	}

	public Task Save()
	{
		SaveUnits();
		return Task.CompletedTask;
	}

	private bool CanSaveUnits()
	{
		return true;
	}

	private void CheckChange()
	{
		// The panel is dirty when the box for the current units is unchecked. For example, if the
		// units are Metric and the user checks English, MetricChecked becomes false and IsDirty
		// becomes true.
		switch (DevicePropertyFormatter.DisplayUnits)
		{
			case Units.Metric:
				IsDirty = !MetricChecked;
				break;
			case Units.English:
				IsDirty = !EnglishChecked;
				break;
			default:
				// Any other Units value throws.
				throw new NotImplementedException();
		}
	}

	private void OnLoad()
	{
		_initialValue = DevicePropertyFormatter.DisplayUnits;
		switch (DevicePropertyFormatter.DisplayUnits)
		{
			case Units.Metric:
				MetricChecked = true;
				break;
			case Units.English:
				EnglishChecked = true;
				break;
			default:
				throw new NotImplementedException();
		}
	}

	partial void OnEnglishCheckedChanged(bool value)
	{
		// This sets the other box, whose handler sets this one back to the same value. The
		// generated setter ignores an unchanged value, so the loop stops after one step.
		MetricChecked = !value;
		CheckChange();
	}

	partial void OnIsDirtyChanged(bool value)
	{
		if (Parent != null)
		{
			// The parent tracks dirty children so that it knows which panels still need saving.
			if (value)
				Parent.AddDirtyChild(this);
			else
				Parent.RemoveDirtyChild(this);
		}
	}

	partial void OnIsInvalidChanged(bool value)
	{
		if (Parent != null)
		{
			if (value)
				Parent.AddInvalidChild(this);
			else
				Parent.RemoveInvalidChild(this);
		}
	}

	partial void OnMetricCheckedChanged(bool value)
	{
		EnglishChecked = !value;
		CheckChange();
	}

	[RelayCommand(CanExecute = nameof(CanSaveUnits))]
	private void SaveUnits()
	{
		// The preference is saved before the formatter changes. _initialValue is updated only
		// after logging, so the log shows both the old and the new units.
		Settings.Default.MetricUnits = MetricChecked;
		DevicePropertyFormatter.DisplayUnits = MetricChecked ? Units.Metric : Units.English;
		Logger.LogInformation("Changing units from {FromUnits} to {ToUnits}", _initialValue, DevicePropertyFormatter.DisplayUnits);
		Settings.Default.Save();
		_initialValue = DevicePropertyFormatter.DisplayUnits;
		IsDirty = false;
	}

	[RelayCommand]
	private void ViewLoaded()
	{
		OnLoad();
	}
}
