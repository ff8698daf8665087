/*
 * Wraps a plugin-supplied diagnostic view as a category: display name, icon and sort order come
 * straight from the view provider, Load fetches the view and its view model, and the advanced flag
 * is pushed back to the provider.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

public sealed partial class DiagnosticsCustomCategoryViewModel : DiagnosticsCategoryViewModel
{
	private readonly IDiagnosticViewProvider _viewProvider;

    [ObservableProperty]
	private object _view;
	private object _vm;

	public DiagnosticsCustomCategoryViewModel(IDiagnosticViewProvider viewProvider, IPluginService<IDiagnosticsProvider> provider, Action<DiagnosticsCategoryViewModel> selectedAction, DiagnosticPluginViewModel parent) : base(provider, selectedAction, parent)
	{
		_viewProvider = viewProvider;
	}

	public override string DisplayName { get => _viewProvider.DisplayName; }
	/// <summary>
	/// Maps the provider's icon onto ButtonIcons by member name, so Enum.Parse throws if that name
	/// has no ButtonIcons member.
	/// </summary>
	public override DorneBex.Wpf.ButtonIcons Icon { get => Enum.Parse<DorneBex.Wpf.ButtonIcons>(_viewProvider.Icon.ToString()); }

	public override int SortOrder => _viewProvider.SortOrder;

	public override Task Load()
	{
		View = _viewProvider.View;
		// Plugins supply views of the older family, whose view model is their DataContext.
		_vm = (View as IView)?.ViewModel ?? (View as ELBELIA.Alta.Views.IView)?.DataContext;
		return Task.CompletedTask;
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		// The view model found in Load is disposed here, after the base cleanup.
		_vm.TryDispose();
	}

	protected override void WhenIsAdvancedEnabledChanged()
	{
		_viewProvider.IsAdvancedEnabled = IsAdvancedEnabled;
	}
}
