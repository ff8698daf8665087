/*
 * Hosts a map import as a lightbox. It hands import providers the locator, view factory, plugin
 * host, logger, storage and map factory, along with the files to import, the current one and
 * cancel or smart-import flags.
 */
using System.Collections.Generic;
using JS.Common.Logging;
using Mvvm.Overlay.Lightboxes;
using GalaSoft.MvvmLight;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;

namespace ELBELIA.Plugins.Services
{
	public interface IMapImportHost : ILightboxViewModel
	{
		IViewModelLocator Locator { get; }
		IViewFactory ViewFactory { get; }
		IPluginHost PluginHost { get; }
		ILogger Logger { get; }
		ISystemStorage SystemStorage { get; }
		IMapFactory MapFactory { get; }
		IReadOnlyList<string> FilesToImport { get; }
		string CurrentImportFile { get; }
		ImportViewModel ViewModel { get; }
		bool IsCancelable { get; set; }

		void AdvanceToNextImportFile();

		bool IsSmartImport { get; set; }
	}
}
