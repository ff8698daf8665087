using System.Collections.Generic;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins.Services
{
	/// <summary>
	/// Adds custom views, grouped views and buttons on top of the base diagnostics contract.
	/// </summary>
	public interface ICustomDiagnosticsProvider : IDiagnosticsProvider
	{
		string DisplayName { get; }
		IReadOnlyList<IDiagnosticViewProvider> CustomCategoryViews { get; }
		/// <summary>
		/// Keyed by group name; each key maps to the views shown in that group.
		/// </summary>
		IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CustomGroupViews { get; }
		IReadOnlyList<IconButtonViewModel> DiagnosticsButtons { get; }

		/// <summary>
		/// Must run before the view lists are read; DestroyViews releases what it built.
		/// </summary>
		void Initialize(ELBELIA.Alta.IApplicationServiceProvider serviceProvider, IViewFactory viewFactory, IPluginService<IDiagnosticsProvider> pluginService);
		void DestroyViews();
		/// <summary>
		/// Nullable: null means this provider supplies no icon for the category.
		/// </summary>
		ButtonIcons? GetDiagnosticIcon(CategorizedPropertyContainer<IDeviceDiagnostic> category);
	}

	public interface IDiagnosticViewProvider
	{
		IView View { get; }
		ButtonIcons Icon { get; }
		string DisplayName { get; }
		int SortOrder { get; }
		bool IsAdvancedEnabled { get; set; }
		void Cleanup();
	}
}
