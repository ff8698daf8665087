using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins.Services
{
	/// <summary>
	/// Base for plugin diagnostics providers that wraps an existing device provider; enable,
	/// disable, the logger and the diagnostics list all pass straight through to the wrapped
	/// device.
	/// </summary>
	public abstract class CustomDiagnosticsProvider : ICustomDiagnosticsProvider
	{
		#region Fields

		private readonly IDiagnosticsProvider _device;

		#endregion

		#region Constructors

		/// <summary>
		/// The device is stored as given with no null check, so a null here only fails later, on
		/// the first forwarded call.
		/// </summary>
		protected CustomDiagnosticsProvider(IDiagnosticsProvider device)
		{
			_device = device;
		}
		#endregion Constructors

		#region Properties

		public abstract IReadOnlyList<IDiagnosticViewProvider> CustomCategoryViews { get; }
		public abstract IReadOnlyDictionary<string, IList<DiagnosticViewProvider>> CustomGroupViews { get; }
        public abstract IReadOnlyList<Alta.Setup.IconButtonViewModel> DiagnosticsButtons { get; }
        public abstract string DisplayName { get; }
		protected IDiagnosticsProvider Provider => _device;

		#endregion Properties

		#region Methods

		public abstract void DestroyViews();

		/// <summary>
		/// Returning null means no custom icon is supplied for the category; derived classes
		/// override this to choose one.
		/// </summary>
		public virtual ButtonIcons? GetDiagnosticIcon(CategorizedPropertyContainer<IDeviceDiagnostic> category)
		{
			return null;
		}

		#endregion Methods

		#region IDiagnosticsProvider
		/// <summary>Raised when diagnostics have been disabled for this object.</summary>
		public event EventHandler DiagnosticsDisabled
		{
			add { _device.DiagnosticsDisabled += value; }
			remove { _device.DiagnosticsDisabled -= value; }
		}

		/// <summary>Raised when diagnostics have been enabled for this object.</summary>
		public event EventHandler DiagnosticsEnabled
		{
			add { _device.DiagnosticsEnabled += value; }
			remove { _device.DiagnosticsEnabled -= value; }
		}
		#endregion IDiagnosticsProvider

		#region IDiagnosticsProvider
		/// <summary>Allows for diagnostic events to be logged using the context of the device</summary>
		public IDiagnosticLogger DiagnosticLogger
		{
			get { return _device.DiagnosticLogger; }
			// Setting the logger writes through to the wrapped device, so the device itself logs
			// with the new value.
			set { _device.DiagnosticLogger = value; }
		}
		#endregion IDiagnosticsProvider

		#region IDiagnosticsProvider
		/// <summary>Diagnostics to display</summary>
		public IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics => _device.Diagnostics;
		#endregion IDiagnosticsProvider

		#region IDiagnosticsProvider
		/// <summary>Indicates whether diagnostics are enabled for this device</summary>
		public bool IsDiagnosticsEnabled => _device.IsDiagnosticsEnabled;
		#endregion IDiagnosticsProvider

		#region IDiagnosticsProvider
		/// <summary>Disables diagnostics for this device.</summary>
		public void DisableDiagnostics()
		{
			_device.DisableDiagnostics();
		}

		/// <summary>Disables diagnostics for this device on a background thread.</summary>
		public Task DisableDiagnosticsAsync()
		{
			return _device.DisableDiagnosticsAsync();
		}

		/// <summary>Enables diagnostics for this device.</summary>
		public void EnableDiagnostics()
		{
			_device.EnableDiagnostics();
		}

		/// <summary>Enables diagnostics for this device on a background thread.</summary>
		public Task EnableDiagnosticsAsync()
		{
			return _device.EnableDiagnosticsAsync();
		}
		#endregion IDiagnosticsProvider

		#region ICustomDiagnosticsProvider
		/// <summary>
		/// These three stay null until Initialize runs, so derived classes must not read them in
		/// their constructors.
		/// </summary>
		protected IPluginService<IDiagnosticsProvider> PluginService { get; private set; }
		protected IViewFactory ViewFactory { get; private set; }
	    protected IApplicationServiceProvider ApplicationServices { get; private set; }

		/// <summary>
		/// Each call replaces all three services; no argument is checked for null.
		/// </summary>
		public void Initialize(IApplicationServiceProvider applicationServiceProvider, IViewFactory viewFactory, IPluginService<IDiagnosticsProvider> pluginService)
		{
			ViewFactory = viewFactory;
			PluginService = pluginService;
		    ApplicationServices = applicationServiceProvider;
		}
		#endregion ICustomDiagnosticsProvider
	}
}
