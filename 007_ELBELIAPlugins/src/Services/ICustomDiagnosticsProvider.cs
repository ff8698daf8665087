/*
 * Extends a diagnostics provider with a display name, custom category and group views, and
 * buttons, plus default methods that read those properties. Initialize takes the services, view
 * factory and the provider's own plugin service, and DestroyViews releases the views.
 * GetDiagnosticsButtons maps each icon by name through Enum.Parse, which throws ArgumentException
 * when the target enum has no member of that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins.Services
{
	public interface ICustomDiagnosticsProvider : IDiagnosticsProvider
	{
		string DisplayName { get; }
		IReadOnlyList<IDiagnosticViewProvider> CustomCategoryViews { get; }
		IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CustomGroupViews { get; }
		IReadOnlyList<IconButtonViewModel> DiagnosticsButtons { get; }

		/// <summary>
		/// This default returns the property as it is, so a null CustomGroupViews comes back null.
		/// GetDiagnosticsButtons instead substitutes an empty list.
		/// </summary>
		IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> GetCustomGroupViews() => CustomGroupViews;

		IReadOnlyList<IDiagnosticViewProvider> GetCustomCategoryViews() => CustomCategoryViews;

		/// <summary>
		/// The buttons in the program's button form, sharing each button's command, icon and name.
		/// </summary>
		IReadOnlyList<DorneBex.Wpf.ViewModels.IconButtonViewModel> GetDiagnosticsButtons() =>
			(DiagnosticsButtons ?? Array.Empty<IconButtonViewModel>()).Select(b => new DorneBex.Wpf.ViewModels.IconButtonViewModel
			{
				Command = b.Command, Icon = Enum.Parse<DorneBex.Wpf.ButtonIcons>(b.Icon.ToString()), DisplayName = b.DisplayName, IsVisible = b.IsVisible
			}).ToList();

		void Initialize(ELBELIA.Alta.IApplicationServiceProvider serviceProvider, IViewFactory viewFactory, IPluginService<IDiagnosticsProvider> pluginService);
		void DestroyViews();
		/// <summary>
		/// The result is nullable, so a category can come back without an icon.
		/// </summary>
		ButtonIcons? GetDiagnosticIcon(CategorizedPropertyContainer<IDeviceDiagnostic> category);
	}

	/// <summary>
	/// One diagnostic view with its icon, name and sort key. IsAdvancedEnabled has a setter, so
	/// callers can switch it after creation.
	/// </summary>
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
