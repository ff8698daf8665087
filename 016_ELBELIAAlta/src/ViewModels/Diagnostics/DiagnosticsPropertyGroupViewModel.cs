/*
 * Keeps every diagnostic of one device property group as a view model in a full list and shows a
 * filtered copy in Diagnostics. Advanced diagnostics appear only while IsAdvancedEnabled is true,
 * and the filter reruns whenever that flag changes. Connect, disconnect and dispose go to the full
 * list, so hidden diagnostics get them too.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

public sealed partial class DiagnosticsPropertyGroupViewModel : ViewModelBase
{
	private readonly DevicePropertyGroup<IDeviceDiagnostic> _propertyGroup;
	[ObservableProperty]
	private ObservableCollection<DiagnosticPropertyViewModel> _diagnostics;
	private List<DiagnosticPropertyViewModel> _allDiagnostics;
	[ObservableProperty]
	private bool _hasVisibleDiagnostics;
	[ObservableProperty]
	private bool _isAdvancedEnabled;

	public DiagnosticsPropertyGroupViewModel(DevicePropertyGroup<IDeviceDiagnostic> propertyGroup)
	{
		_propertyGroup = propertyGroup ?? throw new ArgumentNullException(nameof(propertyGroup));

		GroupHeader = propertyGroup.GroupDisplayName ?? propertyGroup.GroupName;
		Initialize();
	}

	public string GroupHeader { get; }

	public void NotifyConnected()
	{
		if(Diagnostics is not null)
		{
			foreach(var d in _allDiagnostics)

			{
				d.NotifyConnected();
			}
		}
	}

	public void NotifyDisconnected()
	{
		if (Diagnostics is not null)
		{
			foreach (var d in _allDiagnostics)

			{
				d.NotifyDisconnected();
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		if (Diagnostics is not null)
		{
			foreach (var d in _allDiagnostics)

			{
				d.Dispose();
			}
		}
	}

	private void FillVisibleList()
	{
		Diagnostics.Clear();
		foreach(var d in _allDiagnostics)
		{
			// For example, with three diagnostics of which one is advanced, two are shown while
			// the flag is false and all three once it turns true.
			if (IsAdvancedEnabled || !d.Advanced)
			{
				Diagnostics.Add(d);
            }
		}
	}

	private void Initialize()
	{
		Diagnostics = new();
		_allDiagnostics = new();

		foreach (var diag in _propertyGroup.Properties)
		{
			HasVisibleDiagnostics = true;

			var diagnosticVM = new DiagnosticPropertyViewModel(diag);
			_allDiagnostics.Add(diagnosticVM);
		}

		FillVisibleList();
	}

	partial void OnIsAdvancedEnabledChanged(bool value)
	{
		// The generated setter calls this only on a real change, so assigning false to a new group
		// does nothing here.
		FillVisibleList();
	}
}
